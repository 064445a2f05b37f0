using System;

namespace brivatia
{
    /// <summary>
    /// The instrumentation and video-capture reports that the automated run sends to the
    /// Hinterland machine, on the same endpoint prefix as the handshake and finalize.
    /// </summary>
    public sealed partial class HinterlandClient
    {
        private void NetInstrument(string sequenceName, bool start)
        {
            // The console, identity and SKU fields identify the sending build, the same as in the
            // handshake and finalize.
            var endpoint = $"{NetUrlPrefix}/instrument";
            var payload = new Hinterland.Messages.Unity.Xbox.Instrument
            {
                ConsoleAddress = cmdBuildConsole,
                BuildIdentity = cmdBuildIdentity,
                BuildSku = cmdBuildSku,
                SequenceName = sequenceName,
                Start = start
            };

            NetSend(endpoint, payload);
        }

        private void NetTriggerVideoCapture(string sequenceName, int durationSeconds)
        {
            // durationSeconds is passed through as given; it is not range-checked here.
            var endpoint = $"{NetUrlPrefix}/capture";
            var payload = new Hinterland.Messages.Unity.Xbox.VideoCapture
            {
                ConsoleAddress = cmdBuildConsole,
                BuildIdentity = cmdBuildIdentity,
                BuildSku = cmdBuildSku,
                SequenceName = sequenceName,
                DurationSeconds = durationSeconds
            };

            NetSend(endpoint, payload);
        }
    }
}

namespace Hinterland
{
    /// <summary>
    /// Command-line switches that turn the automated run on; each is followed by its value.
    /// </summary>
    public static class CommandLine
    {
        public const string SetHinterlandMachine = "-hinterlandMachine";
        public const string SetBuildIdentity = "-buildIdentity";
        public const string SetBuildSku = "-buildSku";
        public const string SetBuildConsole = "-buildConsole";
        public const string SetReloadPoints = "-reloadPoints";
    }
}

namespace Hinterland.Messages.Unity.Xbox
{
    /// <summary>
    /// Plain public fields so the message serialises by field name; renaming a field changes what
    /// the receiving machine sees.
    /// </summary>
    [Serializable]
    public class Handshake
    {
        public string ConsoleAddress;
        public string BuildIdentity;
        public string BuildSku;
    }

    [Serializable]
    public class Finalize
    {
        public string ConsoleAddress;
        public string BuildIdentity;
        public string BuildSku;
    }

    /// <summary>
    /// The same identifying fields as Handshake and Finalize, plus the sequence name and start
    /// flag.
    /// </summary>
    [Serializable]
    public class Instrument
    {
        public string ConsoleAddress;
        public string BuildIdentity;
        public string BuildSku;
        public string SequenceName;
        public bool Start;
    }

    [Serializable]
    public class VideoCapture
    {
        public string ConsoleAddress;
        public string BuildIdentity;
        public string BuildSku;
        public string SequenceName;
        public int DurationSeconds;
    }
}
