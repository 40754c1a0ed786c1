/*
 * Internal single-method contract exposing a Bake call.
 */
namespace CinemaDirector.Helpers
{
    internal interface IBakeable
    {
        void Bake();
    }
}
