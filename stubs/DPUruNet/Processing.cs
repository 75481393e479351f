// Stand-in for the matching engine of the fingerprint reader's SDK (DPUruNet). A template is a 16x16 grid
// of the image's mean intensities; the dissimilarity of two templates is their mean absolute difference,
// scaled so that 0 means the same template and Constants.PROBABILITY_ONE the greatest difference.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DPUruNet
{
    public static class FeatureExtraction
    {
        private const int Grid = 16;

        public static DataResult<Fmd> CreateFmdFromFid(Fid fid, Constants.Formats.Fmd format)
        {
            if (fid == null || fid.Views.Count == 0)
                return new DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null);

            Fid.Fiv view = fid.Views[0];
            return CreateFmdFromRaw(view.RawImage, view.FingerPosition, fid.CbeffId, view.Width, view.Height, fid.Resolution, format);
        }

        public static DataResult<Fmd> CreateFmdFromRaw(byte[] rawImage, int fingerPosition, int cbeffId, int width, int height, int resolution, Constants.Formats.Fmd format)
        {
            if (rawImage == null || width <= 0 || height <= 0 || rawImage.Length < width * height)
                return new DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null);

            long[] sums = new long[Grid * Grid];
            int[] counts = new int[Grid * Grid];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int cell = (y * Grid / height) * Grid + x * Grid / width;
                    sums[cell] += rawImage[y * width + x];
                    counts[cell]++;
                }
            }

            byte[] template = sums.Select((sum, i) => (byte)(counts[i] == 0 ? 0 : sum / counts[i])).ToArray();
            return new DataResult<Fmd>(Constants.ResultCode.DP_SUCCESS, new Fmd(format, width, height, template));
        }
    }

    public static class Comparison
    {
        /// <summary>
        /// index1 and index2 are ignored, whereas in the SDK they pick which view of each Fmd to
        /// compare. The score here is a scaled pixel difference rather than the SDK's
        /// false-match-based dissimilarity, so thresholds tuned on one do not carry over to the
        /// other.
        /// </summary>
        public static CompareResult Compare(Fmd fmd1, int index1, Fmd fmd2, int index2)
        {
            if (fmd1 == null || fmd2 == null || fmd1.Template.Length != fmd2.Template.Length)
                return new CompareResult(Constants.ResultCode.DP_INVALID_PARAMETER, Constants.PROBABILITY_ONE);

            return new CompareResult(Constants.ResultCode.DP_SUCCESS, Score(fmd1, fmd2));
        }

        /// <summary>
        /// The indexes of the templates whose score lies under thresholdScore, best first, at most maxResult.
        /// </summary>
        public static IdentifyResult Identify(Fmd fmd, int index, IEnumerable<Fmd> fmds, int thresholdScore, int maxResult)
        {
            if (fmd == null || fmds == null)
                return new IdentifyResult(Constants.ResultCode.DP_INVALID_PARAMETER, null);

            // Each match reports view 0, and index is only passed on to Compare, which ignores it.
            int[][] indexes = fmds.Select((candidate, i) => new { i, score = Compare(fmd, index, candidate, 0).Score })
                .Where(match => match.score < thresholdScore)
                .OrderBy(match => match.score)
                .Take(maxResult)
                .Select(match => new[] { match.i, 0 })
                .ToArray();
            return new IdentifyResult(Constants.ResultCode.DP_SUCCESS, indexes);
        }

        private static int Score(Fmd fmd1, Fmd fmd2)
        {
            long difference = 0;
            for (int i = 0; i < fmd1.Template.Length; i++)
            {
                difference += Math.Abs(fmd1.Template[i] - fmd2.Template[i]);
            }
            return (int)(difference * Constants.PROBABILITY_ONE / (255L * Math.Max(1, fmd1.Template.Length)));
        }
    }

    public static class Enrollment
    {
        /// <summary>
        /// Averages four or more pre-enrolment templates into one; with fewer it is not ready.
        /// </summary>
        public static DataResult<Fmd> CreateEnrollmentFmd(Constants.Formats.Fmd format, IEnumerable<Fmd> fmds)
        {
            List<Fmd> list = fmds.ToList();
            if (list.Count < 4)
                return new DataResult<Fmd>(Constants.ResultCode.DP_ENROLLMENT_NOT_READY, null);

            byte[] template = list[0].Template.Select((value, i) => (byte)Math.Round(list.Average(fmd => (int)fmd.Template[i]))).ToArray();
            return new DataResult<Fmd>(Constants.ResultCode.DP_SUCCESS, new Fmd(format, list[0].Width, list[0].Height, template));
        }
    }
}
