/*
 * Source environments, numbered Production 0, Test 1 and Dev 2.
 */
namespace DSAUtility
{
    public enum SourceEnvironment
    {
        Production,
        Test,
        Dev
    }
}
