// Stand-in for LitMotion: the handle of a running motion.
namespace LitMotion
{
    public struct MotionHandle { }
}
