// Temporary placeholders of types owned by other parts; removed at merge.
using System;
using System.Collections.Generic;

public class GuidReference
{
    public UnityEngine.GameObject gameObject { get { return null; } }
    public event Action<UnityEngine.GameObject> OnGuidAdded;
    public event Action OnGuidRemoved;
}

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelFor
        {
            return default(JobHandle);
        }
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        public Vector3 position { get; set; }
    }

    public struct TransformAccessArray
    {
        public TransformAccessArray(int capacity, int desiredJobCount = -1) { }
        public int length { get { return 0; } }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static Unity.Jobs.JobHandle ScheduleReadOnly<T>(this T jobData, TransformAccessArray transforms, int batchSize, Unity.Jobs.JobHandle dependsOn = default(Unity.Jobs.JobHandle)) where T : struct, IJobParallelForTransform
        {
            return default(Unity.Jobs.JobHandle);
        }
    }
}

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute { }
}

namespace Unity.Burst
{
    public class BurstCompileAttribute : Attribute { }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get { return null; } }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }
}

namespace Steamworks
{
    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() { return "english"; }
    }
}

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public static Camera main { get { return null; } }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public int nameHash { get { return 0; } }
        public AnimatorControllerParameterType type { get { return AnimatorControllerParameterType.Float; } }
    }

    public class Animator : Behaviour
    {
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }
        public float GetFloat(int id) { return 0f; }
        public void SetFloat(int id, float value) { }
        public int GetInteger(int id) { return 0; }
        public void SetInteger(int id, int value) { }
        public bool GetBool(int id) { return false; }
        public void SetBool(int id, bool value) { }
        public void SetTrigger(int id) { }
    }
}
