/*
 * Runs an automated performance pass driven by command-line arguments. Initialise builds one
 * static instance from them, and its constructor posts a handshake to the named machine straight
 * away. OnStartGame queues every reload point flagged for automated tests, optionally narrowed by
 * name prefixes. OnUpdate is called each frame with a flag that marks a level change, and it steps
 * a stage machine: load the next point, let it settle, warm up while requesting a capture,
 * instrument for a fixed window, cool down, then repeat. When the queue is empty it posts a
 * finalize message and idles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;

namespace brivatia
{
    public sealed partial class HinterlandClient
    {
        private static HinterlandClient singleton;

        private readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Cleared by a failed request when errors are not ignored; StartGame, Update and
        /// IsHinterlandRunning all read it, so one failure halts the whole pass.
        /// </summary>
        private bool runHinterland = true;

        private readonly string cmdTargetMachine;
        private readonly string cmdBuildIdentity;
        private readonly string cmdBuildConsole;
        private readonly string cmdBuildSku;
        private bool ignoreErrors;

        private string[] filterReloadPoints;

        /// <summary>
        /// Stage lengths in seconds: settling after a load, the gap before and after
        /// instrumentation, and the instrumentation window.
        /// </summary>
        private readonly float configStabilizeTime = 5.0f;
        private readonly float configInstrumentGapTime = 5.0f;
        private readonly float configInstrumentationTime = 15.0f;

        private readonly float startTime;
        /// <summary>
        /// Uses real time since construction, so stage timing is not affected by time scale.
        /// </summary>
        private float elapsedSeconds => Time.realtimeSinceStartup - startTime;

        private SequenceStage _sequenceStage;
        /// <summary>
        /// Every assignment logs the old and new stage with the elapsed time, even when the value
        /// does not change.
        /// </summary>
        private SequenceStage sequenceStage
        {
            get => _sequenceStage;

            set
            {
                var typeSeq = typeof(SequenceStage);
                Debug.Log($"HINTERLAND @{elapsedSeconds} | stage change [{Enum.GetName(typeSeq, _sequenceStage)}] -> [{Enum.GetName(typeSeq, value)}]");
                _sequenceStage = value;
            }
        }

        private string currentSequenceName;

        private readonly Queue<string> reloadPointsToInstrument = new Queue<string>();

        private float sequenceTimeStarted;
        /// <summary>
        /// Absolute elapsed time at which the current timed stage ends; it is -1 while waiting on a
        /// load.
        /// </summary>
        private float sequenceTimeTillNext;

        private enum SequenceStage
        {
            WaitingForInitialLoad, WaitingOnNextLevelLoad, RunningStabilize, RunningWarmup, RunningInstrumentation, RunningCooldown, Complete
        }

        private HinterlandClient(string machine, string identity, string console, string sku, bool ignoreError, string reloadPoints = null)
        {
            cmdTargetMachine = machine;
            cmdBuildIdentity = identity;
            cmdBuildConsole = console;
            cmdBuildSku = sku;
            ignoreErrors = ignoreError;

            startTime = Time.realtimeSinceStartup;

            if (reloadPoints != null)
            {
                // Comma-separated and trimmed, so "Forest, cave" gives two prefixes; the field
                // stays null when the argument is absent.
                filterReloadPoints = reloadPoints.Split(',').Select(s => s.Trim()).ToArray();
            }

            Debug.Log($"HINTERLAND - activated @ {startTime}s;\nMachine: '{cmdTargetMachine}'\nBuild ID: '{cmdBuildIdentity}'\nBuild Sku: '{cmdBuildSku}'\nBuild Console: '{cmdBuildConsole}'");

            NetHandshake();
        }

        /// <summary>
        /// Blocks the calling thread on .Result until the reply arrives. A non-success status
        /// throws from EnsureSuccessStatusCode and reaches the same handler as transport errors, so
        /// without ignoreErrors either kind stops the run.
        /// </summary>
        private void NetSend(string endpoint, object message)
        {
            try
            {
                var jsonMsg = JsonUtility.ToJson(message);

                var httpPost = new HttpRequestMessage(HttpMethod.Post, endpoint)
                {
                    Content = new StringContent(jsonMsg, Encoding.UTF8, "application/json")
                };
                var res = httpClient.SendAsync(httpPost).Result;
                res.EnsureSuccessStatusCode();

                Debug.Log(res.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                if (ignoreErrors)
                {
                    Debug.LogWarning($"HINTERLAND - network action, but ignoring it; {ex.Message}");
                }
                else
                {
                    Debug.LogError($"HINTERLAND - network action failed, ABORTING; {ex.Message}");
                    runHinterland = false;
                }
            }
        }

        /// <summary>
        /// Built from the target machine, a fixed port and a fixed path segment; handshake and
        /// finalize append their own endpoint names.
        /// </summary>
        private string NetUrlPrefix => $"http://{cmdTargetMachine}:{2021}{"/xbox"}";

        private void NetHandshake()
        {
            var endpoint = $"{NetUrlPrefix}/handshake";
            var payload = new Hinterland.Messages.Unity.Xbox.Handshake
            {
                ConsoleAddress = cmdBuildConsole,
                BuildIdentity = cmdBuildIdentity,
                BuildSku = cmdBuildSku
            };

            NetSend(endpoint, payload);
        }

        private void NetFinalize()
        {
            var endpoint = $"{NetUrlPrefix}/finalize";
            var payload = new Hinterland.Messages.Unity.Xbox.Finalize
            {
                ConsoleAddress = cmdBuildConsole,
                BuildIdentity = cmdBuildIdentity,
                BuildSku = cmdBuildSku
            };

            NetSend(endpoint, payload);
        }

        /// <summary>
        /// Collects reload points in definition order, including those on inactive objects. It then
        /// resets to WaitingForInitialLoad with no deadline, so Update waits for the first level
        /// change or the boot timeout.
        /// </summary>
        private void StartGame()
        {
            if (!runHinterland) return;

            if (DebugManager.singleton)
            {
                DebugManager.singleton.DebugShowFPS = true;
            }

            var sbLevels = new StringBuilder();
            sbLevels.AppendLine($"HINTERLAND @{elapsedSeconds} | using the following reload points:");

            var masterDefinition = AppManagerSomerville.MasterGameDefinition;
            if (masterDefinition)
            {
                var progressionMaster = masterDefinition.gameProgressionDefinitionMaster;
                for (var i = 0; i < progressionMaster.definitions.Count; ++i)
                {
                    var reloadPoints = progressionMaster.definitions[i].GetComponentsInChildren<GameProgressionReloadPoint>(includeInactive: true);
                    foreach (var reloadPoint in reloadPoints)
                    {
                        if (ShouldIncludeReloadPoint(reloadPoint))
                        {
                            reloadPointsToInstrument.Enqueue(reloadPoint.developerName);
                            sbLevels.AppendLine(reloadPoint.developerName);
                        }
                    }
                }
            }

            Debug.Log(sbLevels.ToString());

            sequenceStage = SequenceStage.WaitingForInitialLoad;
            sequenceTimeStarted = elapsedSeconds;
            sequenceTimeTillNext = -1;
        }

        /// <summary>
        /// With no filter, every flagged point qualifies; otherwise the developer name must start
        /// with a filter entry, ignoring case, so "cave" accepts "Cave_02" but not "DeepCave".
        /// </summary>
        private bool ShouldIncludeReloadPoint(GameProgressionReloadPoint reloadPoint)
        {
            if (!reloadPoint.IncludeInAutomatedTestSequence) return false;

            if (filterReloadPoints == null || filterReloadPoints.Length == 0) return true;

            // reload point match must be specific from the start; don't want an insidious warning later in the game interfering with the test
            for (var i = 0; i < filterReloadPoints.Length; ++i)
            {
                var filterPoint = filterReloadPoints[i];
                if (reloadPoint.developerName.StartsWith(filterPoint, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// When nothing is left it marks Complete, which has no case in Update, and posts finalize.
        /// Otherwise it asks the app manager to restart from the next name and waits for the caller
        /// to report the level change.
        /// </summary>
        private void TriggerNextReloadPoint()
        {
            if (reloadPointsToInstrument.Count == 0)
            {
                Debug.Log($"HINTERLAND @{elapsedSeconds} | all actions complete");
                sequenceStage = SequenceStage.Complete;

                NetFinalize();

                return;
            }

            sequenceStage = SequenceStage.WaitingOnNextLevelLoad;

            currentSequenceName = reloadPointsToInstrument.Dequeue();

            Debug.Log($"HINTERLAND @{elapsedSeconds} | triggering load of '{currentSequenceName}'");
            AppManagerSomerville.singleton.SetActiveReloadPoint(currentSequenceName);
            AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(currentSequenceName, false);
        }

        private void RunSequenceForLengthOfTime(SequenceStage stage, float lengthOfSequence)
        {
            sequenceTimeStarted = elapsedSeconds;
            sequenceTimeTillNext = sequenceTimeStarted + lengthOfSequence;
            sequenceStage = stage;
        }

        /// <summary>
        /// False before Initialise and after a failed request has stopped the run.
        /// </summary>
        public static bool IsHinterlandRunning => singleton == null ? false : singleton.runHinterland;

        /// <summary>
        /// Stages advance only on the first frame past their deadline. Example: with a level change
        /// reported at 30 s, the point settles until past 35 s, warms up until past 40 s, is
        /// instrumented until past 55 s and cools down until past 60 s.
        /// </summary>
        private void Update(bool markSequenceChange, string sequenceName)
        {
            if (!runHinterland) return;

            switch (sequenceStage)
            {
                case SequenceStage.WaitingForInitialLoad:
                    // Even with no reported level change, the sequence begins once more than 8 s
                    // have passed since construction.
                    var bootingUp = elapsedSeconds > 8.0f;
                    if (markSequenceChange || bootingUp)
                    {
                        TriggerNextReloadPoint();
                        Debug.Log($"HINTERLAND @{elapsedSeconds} | beginning automation");
                    }
                    break;

                case SequenceStage.WaitingOnNextLevelLoad:
                    if (markSequenceChange)
                    {
                        RunSequenceForLengthOfTime(SequenceStage.RunningStabilize, configStabilizeTime);
                        Debug.Log($"HINTERLAND @{elapsedSeconds} | changed to `{sequenceName}`");
                    }
                    break;

                case SequenceStage.RunningStabilize:
                    if (elapsedSeconds > sequenceTimeTillNext)
                    {
                        RunSequenceForLengthOfTime(SequenceStage.RunningWarmup, configInstrumentGapTime);
                        // Requests (int)(15 + 5) = 20 s, which spans warm-up plus instrumentation;
                        // it passes this frame's sequenceName, whereas instrumentation uses the
                        // dequeued reload-point name.
                        NetTriggerVideoCapture(sequenceName, (int)(configInstrumentationTime + configInstrumentGapTime));
                    }
                    break;

                case SequenceStage.RunningWarmup:
                    if (elapsedSeconds > sequenceTimeTillNext)
                    {
                        RunSequenceForLengthOfTime(SequenceStage.RunningInstrumentation, configInstrumentationTime);

                        // An empty current name skips the instrumentation call, but the stage
                        // timing carries on.
                        if (!String.IsNullOrEmpty(currentSequenceName))
                        {
                            NetInstrument(currentSequenceName, true);
                            Debug.Log($"HINTERLAND @{elapsedSeconds} | === instrumentation START : {currentSequenceName} === ");
                        }
                    }
                    break;

                case SequenceStage.RunningInstrumentation:
                    if (elapsedSeconds > sequenceTimeTillNext)
                    {
                        RunSequenceForLengthOfTime(SequenceStage.RunningCooldown, configInstrumentGapTime);

                        if (!String.IsNullOrEmpty(currentSequenceName))
                        {
                            NetInstrument(currentSequenceName, false);
                            Debug.Log($"HINTERLAND @{elapsedSeconds} | === instrumentation END : {currentSequenceName} === ");
                        }
                    }
                    break;

                case SequenceStage.RunningCooldown:
                    if (elapsedSeconds > sequenceTimeTillNext)
                    {
                        TriggerNextReloadPoint();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true at once if an instance already exists. A missing target machine quietly
        /// returns false, while a missing identity, sku or console logs an error first. A required
        /// flag given without a value throws out of this method; for the reload-point filter that
        /// exception is swallowed and no filter is used.
        /// </summary>
        public static bool Initialise()
        {
            if (singleton != null) return true;

            Debug.Log($"Unity Command Line : [{String.Join("] \n [", Environment.GetCommandLineArgs())}]");

            var cmdTargetMachineIP = GetCommandArgumentValue(Hinterland.CommandLine.SetHinterlandMachine);
            if (String.IsNullOrEmpty(cmdTargetMachineIP))
            {
                // didn't get an enable flag so just exit
                Debug.Log($"HINTERLAND | not initialising, no appropriate command arguments found");
                return false;
            }

            Debug.Log(cmdTargetMachineIP);

            var cmdBuildIdentity = GetCommandArgumentValue(Hinterland.CommandLine.SetBuildIdentity);
            if (String.IsNullOrEmpty(cmdBuildIdentity))
            {
                Debug.LogError($"HINTERLAND - cannot find required cmdline argument '{Hinterland.CommandLine.SetBuildIdentity}'");
                return false;
            }

            var cmdBuildSku = GetCommandArgumentValue(Hinterland.CommandLine.SetBuildSku);
            if (String.IsNullOrEmpty(cmdBuildSku))
            {
                Debug.LogError($"HINTERLAND - cannot find required cmdline argument '{Hinterland.CommandLine.SetBuildSku}'");
                return false;
            }

            var cmdBuildConsole = GetCommandArgumentValue(Hinterland.CommandLine.SetBuildConsole);
            if (String.IsNullOrEmpty(cmdBuildConsole))
            {
                Debug.LogError($"HINTERLAND - cannot find required cmdline argument '{Hinterland.CommandLine.SetBuildConsole}'");
                return false;
            }

            string filterReloadPoints = null;
            try
            {
                filterReloadPoints = GetCommandArgumentValue(Hinterland.CommandLine.SetReloadPoints);
            }
            catch { }

            // Errors are not ignored, so the constructor's handshake can already stop the run.
            singleton = new HinterlandClient(cmdTargetMachineIP, cmdBuildIdentity, cmdBuildConsole, cmdBuildSku, ignoreError: false, filterReloadPoints);

            return true;
        }

        /// <summary>
        /// Matches the first argument equal to argName, ignoring case, and returns the one after
        /// it, so [-flag, value] gives "value". It returns null when the flag is absent and throws
        /// when the flag is last.
        /// </summary>
        static string GetCommandArgumentValue(string argName)
        {
            var args = Environment.GetCommandLineArgs();

            var argIndex = Array.FindIndex(args, x => string.Equals(x, argName, StringComparison.OrdinalIgnoreCase));
            if (argIndex >= 0)
            {
                var valueIndex = argIndex + 1;
                if (valueIndex >= args.Length)
                {
                    throw new Exception($"Command line entry [{argName}] specified without argument");
                }

                return args[valueIndex];
            }

            return null;
        }

        /// <summary>
        /// Drops the instance so later static calls do nothing; no finalize message is sent here.
        /// </summary>
        public static void Shutdown()
        {
            singleton = null;
        }

        public static void OnUpdate(bool markSequenceChange, string sequenceName)
        {
            singleton?.Update(markSequenceChange, sequenceName);
        }

        /// <summary>
        /// If OnUpdate runs before this, the default WaitingForInitialLoad stage finds an empty
        /// queue and goes straight to Complete.
        /// </summary>
        public static void OnStartGame()
        {
            singleton?.StartGame();
        }
    }
}
