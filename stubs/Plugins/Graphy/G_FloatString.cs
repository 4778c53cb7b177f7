// Stand-in for Graphy (Tayx.Graphy.Utils.NumString.G_FloatString): the float helpers the scripts call.
using System;

namespace Tayx.Graphy.Utils.NumString
{
    public static class G_FloatString
    {
        public static int ToInt(this float f)
        {
            return (int)Math.Round(f, MidpointRounding.AwayFromZero);
        }
    }
}
