/*
 * Internal contract pairing a settable CanOptimize flag with an Optimize call.
 */
namespace CinemaDirector
{
    internal interface IOptimizable
    {
        bool CanOptimize { get; set; }
        void Optimize();
    }
}
