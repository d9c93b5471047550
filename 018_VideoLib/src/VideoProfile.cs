using FFMpegCore;
using System.Collections.Generic;
using Utils;

namespace VideoLib
{
    /// <summary>
    /// Holds the ffprobe analysis of one file; Profiles is cleared only when updateProfiles is
    /// true.
    /// </summary>
    public class VideoProfile
    {
        public Dictionary<string, string> Profiles { get; set; } = new Dictionary<string, string>();
        private IMediaAnalysis? mediaAnalysis;
        public VideoProfile(string videoFileName, bool updateProfiles = true)
        {
            GetVideoProfiles(videoFileName, updateProfiles);
        }

        private void GetVideoProfiles(string videoFileName, bool updateProfiles)
        {
            try
            {
                VideoHelper.InitFFMpeg();
                mediaAnalysis = FFProbe.Analyse(videoFileName);
                if (updateProfiles == false)
                    return;

                Profiles.Clear();
            }
            catch (System.Exception ex)
            {
                // On failure mediaAnalysis stays null, so GetRotation returns 0.
                Logger.Error(ex);
            }
        }

        public int GetRotation()
        {
            if (mediaAnalysis is null)
                return 0;
            // A stream rotation of 0 is treated as absent so the rotate tag is tried; the sign is
            // flipped, -90 gives 90.
            if (mediaAnalysis.PrimaryVideoStream?.Rotation is not null and not 0)
                return mediaAnalysis.PrimaryVideoStream.Rotation.Value * -1;
            if (int.TryParse(mediaAnalysis.PrimaryVideoStream?.GetRotate(), out int angle))
                return angle;
            return 0;
        }
    }
}
