/*
 * Tests the static Recoding class: its JSON field lookup, that recording fails when no capture
 * device is present, and how RemoveVoiceIdFiles treats the sample folder depending on the last
 * flag given to Init. Each test calls Init again with its own folder, because the settings live in
 * shared static state.
 */
using System;
using System.IO;
using VoiceRecoding;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Recoding is static, so its tests share one class and run one after another.
    /// </summary>
    public class VoiceRecodingTests
    {
        static string NewSampleFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // Only the files' presence matters here; their contents are minimal placeholders.
            File.WriteAllText(Path.Combine(dir, "voice.wav"), "RIFF");
            File.WriteAllText(Path.Combine(dir, "voice.json"), "{}");
            return dir;
        }

        [Fact]
        public void NetParseJsonReadsAFieldAndTellsAbsentFromBroken()
        {
            // Three outcomes are told apart: the field's text, null when the field is missing, and
            // an empty string when the input does not parse.
            Assert.Equal("42", Recoding.NetParseJson("{\"code\":42,\"msg\":\"ok\"}", "code"));
            Assert.Null(Recoding.NetParseJson("{\"msg\":\"ok\"}", "code"));
            Assert.Equal("", Recoding.NetParseJson("{not json", "code"));
        }

        [Fact]
        public void WithoutACaptureDeviceNothingIsRecorded()
        {
            Recoding.Init(NewSampleFolder(), "voice.wav", 0, true);

            Assert.False(Recoding.RecordChecked());
            Assert.False(Recoding.BeginRecordVoiceId());
        }

        [Fact]
        public void RemoveVoiceIdFilesEmptiesTheSampleFolderOnlyWhenFilesAreKept()
        {
            // With the last Init argument true, removal empties the folder; with false it still
            // returns true but leaves both files in place.
            string kept = NewSampleFolder();
            Recoding.Init(kept, "voice.wav", 0, true);
            Assert.True(Recoding.RemoveVoiceIdFiles());
            Assert.Empty(Directory.GetFiles(kept));

            string notKept = NewSampleFolder();
            Recoding.Init(notKept, "voice.wav", 0, false);
            Assert.True(Recoding.RemoveVoiceIdFiles());
            Assert.Equal(2, Directory.GetFiles(notKept).Length);
        }
    }
}
