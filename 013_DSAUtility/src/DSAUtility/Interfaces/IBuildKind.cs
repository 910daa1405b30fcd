/*
 * Classifies the build as production, beta or dev from an assembly given to SetAssembly.
 */
using System.Reflection;

namespace DSAUtility.Interfaces
{
    public interface IBuildKind
    {
        void SetAssembly(Assembly assembly);
        bool IsProdBuild();
        bool IsBetaBuild();
        bool IsDevBuild();
    }
}
