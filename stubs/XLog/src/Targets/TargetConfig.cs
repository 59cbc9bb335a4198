// A stand-in for the XLog library (no registry serves it): a target and the range of levels it takes.
namespace XLog.Targets
{
    public class TargetConfig
    {
        public readonly LogLevel MinLevel;
        public readonly LogLevel MaxLevel;
        public readonly Target Target;

        public TargetConfig(LogLevel minLevel, LogLevel maxLevel, Target target)
        {
            MinLevel = minLevel;
            MaxLevel = maxLevel;
            Target = target;
        }

        public bool Accepts(LogLevel level)
        {
            return level >= MinLevel && level <= MaxLevel;
        }
    }
}
