/*
 * Accepts sound engine result codes as a sink; the setter stores nothing.
 */
using AK;

namespace brivatia
{
    public static class AudioVerifier
    {
        public static AKRESULT Check
        {
            set
            {
            }
        }
    }
}
