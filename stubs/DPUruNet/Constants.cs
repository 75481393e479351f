// Stand-in for the constants of the fingerprint reader's SDK (DPUruNet): only the values its callers name.
namespace DPUruNet
{
    public static class Constants
    {
        /// <summary>The highest dissimilarity score: the two templates surely differ.</summary>
        public const int PROBABILITY_ONE = int.MaxValue;

        public enum ResultCode { DP_SUCCESS, DP_FAILURE, DP_DEVICE_FAILURE, DP_DEVICE_BUSY, DP_INVALID_PARAMETER, DP_ENROLLMENT_NOT_READY }

        public enum CapturePriority { DP_PRIORITY_COOPERATIVE = 2, DP_PRIORITY_EXCLUSIVE = 4 }

        public enum CaptureProcessing { DP_IMG_PROC_DEFAULT, DP_IMG_PROC_PIV, DP_IMG_PROC_ENHANCED, DP_IMG_PROC_UNPROCESSED }

        public enum CaptureQuality { DP_QUALITY_GOOD, DP_QUALITY_TIMED_OUT, DP_QUALITY_CANCELED, DP_QUALITY_NO_FINGER }

        public enum ReaderStatuses { DP_STATUS_READY, DP_STATUS_BUSY, DP_STATUS_NEED_CALIBRATION, DP_STATUS_FAILURE }

        public enum ReaderModality { DP_RM_AREA_SENSOR, DP_RM_SWIPE_SENSOR }

        public enum ReaderTechnology { DP_RT_OPTICAL, DP_RT_CAPACITIVE }

        public static class Formats
        {
            public enum Fid { ANSI, ISO }

            public enum Fmd { ANSI, ISO, DP_PRE_REGISTRATION, DP_REGISTRATION, DP_VERIFICATION }
        }
    }
}
