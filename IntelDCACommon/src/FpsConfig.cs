namespace Intel.DCA.Common
{
    /// <summary>
    /// Thresholds of the FPS analyzer task's game-phase detection (PolicyContent.FpsConfig).
    /// </summary>
    public class FpsConfig
    {
        public double non_game_phase_signal_threshold { get; set; }

        public double game_phase_fps_threshold { get; set; }

        public int signal_lookahead_num_samples { get; set; }

        public double game_phase_signal_detection { get; set; }

        /// <summary>
        /// Shortest foreground time, in milliseconds, of an application that is analysed.
        /// </summary>
        public long min_time_ms_fgnd_app { get; set; }
    }
}
