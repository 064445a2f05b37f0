// The interactive run: frames at about 60 a second, one stdin command taken per frame once the game is ready
// (a keyboard's keys arrive between frames), reports of what the game's input controller reads, and a clean end
// when the game quits or the input ends.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using brivatia;
using UnityEngine;
using Control = brivatia.InputControllerSomerville.eControlType;

namespace Host
{
    public sealed class Session
    {
        /// <summary>Commands wait for the game and its player, but not longer than this.</summary>
        const int MaxBootFrames = 1200;

        /// <summary>How long the game's own quit path may take before the application is told to quit directly.</summary>
        const int MaxQuitFrames = 1200;

        readonly GameHost m_Host;
        readonly CommandReader m_Commands;
        /// <summary>
        /// The last value reported for each control read as held. A control missing here was last
        /// reported released, or never held.
        /// </summary>
        readonly Dictionary<Control, float> m_HeldControls = new Dictionary<Control, float>();
        bool m_ReportedReady;
        bool m_ReportedPlayer;
        int m_WaitFrames;
        /// <summary>
        /// The frame at which a quit was asked for, or -1 while none is pending. While it is 0 or
        /// more, no command is taken.
        /// </summary>
        int m_QuitRequestedAt = -1;

        public Session(GameHost host, CommandReader commands)
        {
            m_Host = host;
            m_Commands = commands;
        }

        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            // The time the next frame is due, counted from the start rather than from the last
            // frame. A slow frame is made up by skipping sleeps: if FrameTime is 1/60 s, a 50 ms
            // frame leaves the next two frames unslept.
            double next = 0.0;
            while (!GameHost.HasQuit)
            {
                TakeCommand();
                // A command can end the game (quit, or end of input). No frame is run after that.
                if (GameHost.HasQuit)
                {
                    break;
                }
                m_Host.Frame();
                Report();
                CheckQuitTimeout();

                next += GameHost.FrameTime;
                double ahead = next - clock.Elapsed.TotalSeconds;
                if (ahead > 0.0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
            Console.WriteLine("[host] the game has quit");
        }

        void TakeCommand()
        {
            // Once a quit is pending, input is left unread while the game's own quit path runs.
            if (m_QuitRequestedAt >= 0)
            {
                return;
            }
            if (m_WaitFrames > 0)
            {
                m_WaitFrames--;
                return;
            }
            // Commands wait until the player is held, or until MaxBootFrames frames have run
            // (about 20 s at 60 a second). A game that never holds the player still gets its
            // commands.
            if (!m_ReportedPlayer && m_Host.FrameCount < MaxBootFrames)
            {
                return;
            }
            string line;
            if (m_Commands.TryTake(out line))
            {
                Execute(line.Trim());
            }
            else if (m_Commands.Ended)
            {
                Console.WriteLine("[host] end of input: quitting");
                Quit();
            }
        }

        void Execute(string line)
        {
            // Blank lines and lines starting with # are skipped without being echoed.
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
            {
                return;
            }
            Console.WriteLine("> " + line);
            // Runs of spaces and tabs count as one separator.
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Apply returns null on success, or else a message to print.
            string error = Commands.Apply(words, this);
            if (error != null)
            {
                Console.WriteLine("[host] " + error);
            }
        }

        public void Wait(int frames)
        {
            // Replaces any remaining wait rather than adding to it.
            m_WaitFrames = frames;
        }

        public void Quit()
        {
            // Records the frame so CheckQuitTimeout can measure how long the game's own quit
            // takes.
            m_QuitRequestedAt = m_Host.FrameCount;
            GameHost.RequestQuit();
        }

        void CheckQuitTimeout()
        {
            if (m_QuitRequestedAt >= 0 && !GameHost.HasQuit && m_Host.FrameCount - m_QuitRequestedAt > MaxQuitFrames)
            {
                Console.WriteLine("[host] the game did not quit on its own path: Application.Quit");
                Application.Quit();
                // Moves the mark far ahead so the direct quit runs once. The mark stays 0 or more,
                // so commands stay blocked.
                m_QuitRequestedAt = int.MaxValue / 2;
            }
        }

        void Report()
        {
            // Each milestone is printed once only.
            if (!m_ReportedReady && GameHost.IsGameReady)
            {
                m_ReportedReady = true;
                Console.WriteLine("[host] frame " + m_Host.FrameCount + ": game ready (AppManagerSomerville.IsGameReady)");
            }
            if (!m_ReportedPlayer && GameHost.IsPlayerHeld)
            {
                m_ReportedPlayer = true;
                EntityPlayer p = AppManagerSomerville.Helper_PlayerEntity;
                Console.WriteLine("[host] frame " + m_Host.FrameCount + ": player held (IsGameAndMainPlayerReady): " + p.name + " in scene " + p.gameObject.scene.name);
            }
            ReportControls();
        }

        /// <summary>Prints each game control the input controller starts or stops reading as held.</summary>
        void ReportControls()
        {
            InputControllerSomerville controller = CurrentController();
            if (controller == null)
            {
                return;
            }
            foreach (Control c in ControlsOf(controller))
            {
                float value;
                bool held = controller.GetInput(c, out value, InputControllerSomerville.eTrigger.OnHeld);
                float was;
                bool wasHeld = m_HeldControls.TryGetValue(c, out was);
                // A change of value while held is also reported. The compare is exact, so any
                // change prints.
                if (held && (!wasHeld || was != value))
                {
                    m_HeldControls[c] = value;
                    Console.WriteLine("[input] frame " + m_Host.FrameCount + ": input controller reads " + c + " held, value " + Format(value));
                }
                else if (!held && wasHeld)
                {
                    m_HeldControls.Remove(c);
                    Console.WriteLine("[input] frame " + m_Host.FrameCount + ": input controller reads " + c + " released");
                }
            }
        }

        /// <summary>The status command: the game's flags, the player, and the controls the controller reads held.</summary>
        public void PrintStatus()
        {
            AppManagerSomerville app = AppManagerSomerville.singleton;
            Console.WriteLine("[status] frame " + m_Host.FrameCount + ", IsGameReady " + GameHost.IsGameReady
                + ", IsGameAndMainPlayerReady " + GameHost.IsPlayerHeld
                + (app != null ? ", paused " + app.IsGamePlayPaused + ", player control allowed " + app.inputControllerManager.IsPlayerControlAllowed : ""));
            if (app != null)
            {
                Console.WriteLine("[status] " + Menus.Status());
            }
            EntityPlayer p = AppManagerSomerville.Helper_PlayerEntity;
            if (p != null)
            {
                Vector3 pos = p.WorldPosition;
                Console.WriteLine("[status] player " + p.name + " at (" + Format(pos.x) + ", " + Format(pos.y) + ", " + Format(pos.z) + "), facing yaw " + Format(p.WorldRotation.eulerAngles.y));
                StateDrivenCharacterBase c = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
                if (c != null && c.currentState != null)
                {
                    StateDrivenCharacterAnimatorVars v = c.currentState.animatorVars;
                    Console.WriteLine("[status] character " + c.CurrentHighLevelAction + ", state " + c.currentState.name + ", forward intent " + Format(c.currentForwardIntent)
                        + (v.intend_run ? ", intends run" : v.intend_walk ? ", intends walk" : v.intend_pivot ? ", intends pivot" : ", intends idle"));
                    Console.WriteLine("[status] charge power " + c.chargePower.currentPower + ", state " + c.chargePower.CurrentState);
                }
            }
            InputControllerSomerville controller = CurrentController();
            if (controller == null)
            {
                Console.WriteLine("[status] no input controller yet");
                return;
            }
            List<string> held = new List<string>();
            foreach (Control c in ControlsOf(controller))
            {
                float value;
                if (controller.GetInput(c, out value, InputControllerSomerville.eTrigger.OnHeld))
                {
                    held.Add(c + "=" + Format(value));
                }
            }
            Console.WriteLine("[status] input controller " + controller.name + " reads held: " + (held.Count > 0 ? string.Join(", ", held) : "nothing"));
        }

        /// <summary>
        /// Null until the app manager and its input controller manager exist.
        /// </summary>
        static InputControllerSomerville CurrentController()
        {
            AppManagerSomerville app = AppManagerSomerville.singleton;
            if (app == null || app.inputControllerManager == null)
            {
                return null;
            }
            return app.inputControllerManager.currentInputController;
        }

        static IEnumerable<Control> ControlsOf(InputControllerSomerville controller)
        {
            foreach (InputControllerSomerville.InputDefinition d in controller.AvailableControls)
            {
                yield return d.gameType;
            }
        }

        static string Format(float v)
        {
            // Up to two decimals, with a decimal point whatever the machine's culture: 1.234
            // prints "1.23", 2 prints "2".
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
