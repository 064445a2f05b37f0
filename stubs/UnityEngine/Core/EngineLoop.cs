// Stands in for the Unity engine's player loop: the start program and the tests drive frames with it. One
// frame: input edges, time, scene loads, Start, FixedUpdate steps, Invoke, Update, coroutines, LateUpdate,
// OnGUI (once: the frame's repaint), end-of-frame coroutines, then the objects destroyed this frame;
// Application.Quit is seen at the end.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static bool s_QuitRequested;
        static bool s_RuntimeInitialized;

        /// <summary>Set at the end of the frame in which Application.Quit was called, after OnApplicationQuit ran;
        /// from then on Frame does nothing (the player has quit) until Reset.</summary>
        public static bool quitRequested
        {
            get { return s_QuitRequested; }
        }

        /// <summary>One frame of 1/60 s.</summary>
        public static void Frame()
        {
            Frame(1f / 60f);
        }

        /// <summary>One frame that took deltaTime seconds of real time.</summary>
        public static void Frame(float deltaTime)
        {
            if (s_QuitRequested)
            {
                return;
            }
            SceneManager.ActiveSceneData();
            Input.NextFrame();
            Time.BeginFrame(deltaTime);
            SceneManager.ProcessOperations();
            ScriptRegistry.RunStarts();

            while (Time.NextFixedStep())
            {
                Time.s_InFixedStep = true;
                try
                {
                    ScriptRegistry.Run(ScriptRegistry.fixedUpdates, FixedUpdateOf);
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }

            ScriptRegistry.RunStarts();
            Invokes.Run();
            ScriptRegistry.Run(ScriptRegistry.updates, UpdateOf);
            AI.NavMeshAgent.StepAgents(Time.deltaTime);
            Coroutines.ResumeAfterUpdate();
            ScriptRegistry.Run(ScriptRegistry.lateUpdates, LateUpdateOf);
            ScriptRegistry.Run(ScriptRegistry.guis, OnGUIOf);
            Coroutines.ResumeEndOfFrame();
            Destruction.ProcessQueue();

            if (Application.quitRequested)
            {
                s_QuitRequested = true;
                SendApplicationQuit();
            }
        }

        /// <summary>n frames of 1/60 s.</summary>
        public static void Frames(int n)
        {
            for (int i = 0; i < n && !s_QuitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>Destroys every object (OnDisable, OnDestroy), unloads every scene, clears the build list,
        /// and resets Time, Input and the quit flag: the next object made starts a fresh player.</summary>
        public static void Reset()
        {
            SceneManager.Reset();
            foreach (ScriptableObject so in ScriptableObject.s_Live.ToArray())
            {
                Destruction.DestroyNow(so);
            }
            ScriptableObject.s_Live.Clear();
            Destruction.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            ScriptRegistry.Clear();
            Time.Reset();
            Input.Reset();
            Application.quitRequested = false;
            s_QuitRequested = false;
            s_RuntimeInitialized = false;
        }

        /// <summary>The game's [RuntimeInitializeOnLoadMethod] methods, once per player start, before its first scene.</summary>
        internal static void RunRuntimeInitializers()
        {
            if (s_RuntimeInitialized)
            {
                return;
            }
            s_RuntimeInitialized = true;
            string engine = typeof(EngineLoop).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !Array.Exists(assembly.GetReferencedAssemblies(), n => n.Name == engine))
                {
                    continue;
                }
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && method.GetParameters().Length == 0)
                        {
                            method.Invoke(null, null);
                        }
                    }
                }
            }
        }

        static void SendApplicationQuit()
        {
            List<Component> targets = new List<Component>();
            foreach (SceneData scene in SceneManager.LoadedWithDontDestroy())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    foreach (Component c in root.GetComponentsInChildren<Component>())
                    {
                        targets.Add(c);
                    }
                }
            }
            foreach (Component c in targets)
            {
                if (!c.m_Destroyed)
                {
                    Messages.Call(c, c.Info.OnApplicationQuit);
                }
            }
        }

        static System.Reflection.MethodInfo FixedUpdateOf(ScriptInfo info)
        {
            return info.FixedUpdate;
        }

        static System.Reflection.MethodInfo UpdateOf(ScriptInfo info)
        {
            return info.Update;
        }

        static System.Reflection.MethodInfo LateUpdateOf(ScriptInfo info)
        {
            return info.LateUpdate;
        }

        static System.Reflection.MethodInfo OnGUIOf(ScriptInfo info)
        {
            return info.OnGUI;
        }
    }
}
