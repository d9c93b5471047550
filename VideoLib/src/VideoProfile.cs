/*
 * Runs ffprobe on one file and keeps the analysis. When asked, it rebuilds Profiles as a
 * name-to-text table of container, video stream, audio stream and format tag details. Blank values
 * are skipped, and the first value stored under a key wins. GetRotation reads the kept analysis,
 * so it works even when Profiles is left untouched. Failures are logged, not thrown.
 */
using FFMpegCore;
using System.Collections.Generic;
using Utils;

namespace VideoLib
{
    /// <summary>
    /// Holds the ffprobe analysis of one file; Profiles is refilled from it only when updateProfiles is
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
                // Stored before the updateProfiles check, so a profile built with false still
                // answers GetRotation.
                mediaAnalysis = FFProbe.Analyse(videoFileName);
                if (updateProfiles == false)
                    return;

                Profiles.Clear();
                AddProfile(nameof(mediaAnalysis.Duration), mediaAnalysis.Duration.ToString(@"hh\:mm\:ss"));
                AddProfile("Format", mediaAnalysis.Format?.FormatLongName);
                // A rate of 128000 gives "128 kb/s"; a missing format or zero rate gives null,
                // which AddProfile skips.
                AddProfile("BitRate", mediaAnalysis.Format?.BitRate > 0 ? $"{mediaAnalysis.Format.BitRate / 1000:0} kb/s" : null);
                if (mediaAnalysis.PrimaryVideoStream is { } video)
                {
                    AddProfile("VideoCodec", video.CodecLongName);
                    AddProfile("FrameSize", $"{video.Width} x {video.Height}");
                    // With "0.##", 29.97 prints as "29.97 fps" and 25 as "25 fps".
                    AddProfile(nameof(video.FrameRate), $"{video.FrameRate:0.##} fps");
                    AddProfile(nameof(video.PixelFormat), video.PixelFormat);
                    // A rotation of 0 is still added, because "0" is not blank.
                    AddProfile(nameof(video.Rotation), GetRotation().ToString());
                }
                if (mediaAnalysis.PrimaryAudioStream is { } audio)
                {
                    AddProfile("AudioCodec", audio.CodecLongName);
                    AddProfile(nameof(audio.SampleRateHz), $"{audio.SampleRateHz} Hz");
                    AddProfile(nameof(audio.ChannelLayout), audio.ChannelLayout);
                }
                // Missing tags loop over an empty list; a tag whose key is already present is
                // dropped by TryAdd.
                foreach (var tag in mediaAnalysis.Format?.Tags ?? [])
                    AddProfile(tag.Key, tag.Value);
            }
            catch (System.Exception ex)
            {
                // On failure mediaAnalysis stays null, so GetRotation returns 0.
                Logger.Error(ex);
            }
        }

        private void AddProfile(string name, string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                Profiles.TryAdd(name, value);
        }

        public int GetRotation()
        {
            if (mediaAnalysis is null)
                return 0;
            // A stream rotation of 0 is treated as absent so the rotate tag is tried; the sign is
            // flipped, -90 gives 90.
            if (mediaAnalysis.PrimaryVideoStream?.Rotation is not null and not 0)
                return mediaAnalysis.PrimaryVideoStream.Rotation * -1;
            // Fallback: the GetRotate text is parsed as is, with no sign flip; text that doesn't
            // parse falls through to 0.
            if (int.TryParse(mediaAnalysis.PrimaryVideoStream?.GetRotate(), out int angle))
                return angle;
            return 0;
        }
    }
}
