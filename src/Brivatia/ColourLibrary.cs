/*
 * Named colour values grouped by hue, each built from 0–255 channel values divided by 255.
 * RandomColour picks a hue group at random and then a colour within it. Alpha is left at Color's
 * default of full opacity.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace brivatia
{
    public static class ColourLibrary
    {
        /// <summary>
        /// The fields are static but not readonly, so assigning one changes the colour every caller
        /// reads afterwards.
        /// </summary>
        public static class Red
        {
            /// <summary>
            /// Example: 234/255 is about 0.918 for red, 60/255 about 0.235 for green and 83/255
            /// about 0.325 for blue.
            /// </summary>
            public static Color Desire = new Color(234.0f / 255.0f, 60.0f / 255.0f, 83.0f / 255.0f);
            public static Color Burgandy = new Color(141.0f / 255.0f, 2.0f / 255.0f, 31.0f / 255.0f);
            /// <summary>
            /// Red is given directly as 1.0 here, the same as 255/255.
            /// </summary>
            public static Color Ferrari = new Color(1.0f, 40.0f / 255.0f, 0.0f);
            public static Color Indian = new Color(205.0f / 255.0f, 92.0f / 255.0f, 92.0f / 255.0f);
            public static Color Bright = new Color(222.0f / 255.0f, 23.0f / 255.0f, 56.0f / 255.0f);
            /// <summary>
            /// This colour is not among those RandomColour can return.
            /// </summary>
            public static Color Cadmium = new Color(210.0f / 255.0f, 43.0f / 255.0f, 43.0f / 255.0f);
        }

        public static class Green
        {
            public static Color Paris = new Color(80.0f / 255.0f, 200.0f / 255.0f, 120.0f / 255.0f);
            public static Color Hunter = new Color(63.0f / 255.0f, 122.0f / 255.0f, 77.0f / 255.0f);
            /// <summary>
            /// 0.0f / 255.0f is simply zero; writing it this way keeps every channel in the same
            /// 0–255 form.
            /// </summary>
            public static Color Jade = new Color(0.0f / 255.0f, 168.0f / 255.0f, 107.0f / 255.0f);
            public static Color Mint = new Color(152.0f / 255.0f, 251.0f / 255.0f, 152.0f / 255.0f);
            public static Color Emerald = new Color(80.0f / 255.0f, 220.0f / 255.0f, 100.0f / 255.0f);
            public static Color Sacramento = new Color(0.0f / 255.0f, 78.0f / 255.0f, 56.0f / 255.0f);
            /// <summary>
            /// This colour is not among RandomColour's choices.
            /// </summary>
            public static Color Forest = new Color(34.0f / 255.0f, 139.0f / 255.0f, 34.0f / 255.0f);
        }

        public static class Blue
        {
            public static Color Azure = new Color(0.0f / 255.0f, 128.0f / 255.0f, 255.0f / 255.0f);
            public static Color Olympic = new Color(0.0f / 255.0f, 142.0f / 255.0f, 204.0f / 255.0f);
            public static Color Sapphire = new Color(15.0f / 255.0f, 82.0f / 255.0f, 186.0f / 255.0f);
            public static Color Cornflower = new Color(101.0f / 255.0f, 147.0f / 255.0f, 245.0f / 255.0f);
            public static Color Baby = new Color(137.0f / 255.0f, 207.0f / 255.0f, 240.0f / 255.0f);
            /// <summary>
            /// This colour is also left out of RandomColour.
            /// </summary>
            public static Color Cobalt = new Color(0.0f / 255.0f, 71.0f / 255.0f, 171.0f / 255.0f);
        }

        public static class Magenta
        {
            public static Color HotPink = new Color(248.0f / 255.0f, 24.0f / 255.0f, 148.0f / 255.0f);
            public static Color Ruby = new Color(244.0f / 255.0f, 17.0f / 255.0f, 95.0f / 255.0f);
            public static Color Creamy = new Color(255.0f / 255.0f, 105.0f / 255.0f, 180.0f / 255.0f);
        }

        public static class Yellow
        {
            /// <summary>
            /// 255.0f / 255.0f is exactly 1.
            /// </summary>
            public static Color Cyber = new Color(255.0f / 255.0f, 211.0f / 255.0f, 0.0f / 255.0f);
            public static Color Royal = new Color(250.0f / 255.0f, 218.0f / 255.0f, 94.0f / 255.0f);
            public static Color Dijon = new Color(196.0f / 255.0f, 145.0f / 255.0f, 2.0f / 255.0f);
        }

        public static class White
        {
            public static Color Parchment = new Color(239.0f / 255.0f, 235.0f / 255.0f, 216.0f / 255.0f);
            public static Color Envelope = new Color(248.0f / 255.0f, 247.0f / 255.0f, 237.0f / 255.0f);
            public static Color Natural = new Color(238.0f / 255.0f, 238.0f / 255.0f, 229.0f / 255.0f);
        }

        public static class Black
        {
            public static Color Off = new Color(49.0f / 255.0f, 54.0f / 255.0f, 57.0f / 255.0f);
            public static Color Duron = new Color(27.0f / 255.0f, 30.0f / 255.0f, 35.0f / 255.0f);
            public static Color Gunmetal = new Color(31.0f / 255.0f, 38.0f / 255.0f, 42.0f / 255.0f);
        }

        public static class Grey
        {
            /// <summary>
            /// The channels are nearly equal (132, 132, 130), which keeps these greys close to
            /// neutral.
            /// </summary>
            public static Color Battleship = new Color(132.0f / 255.0f, 132.0f / 255.0f, 130.0f / 255.0f);
            public static Color Titanium = new Color(135.0f / 255.0f, 134.0f / 255.0f, 129.0f / 255.0f);
            public static Color Dolphin = new Color(130.0f / 255.0f, 142.0f / 255.0f, 132.0f / 255.0f);
        }

        /// <summary>
        /// Every read makes new random draws, so two reads in a row can differ.
        /// </summary>
        public static Color RandomColour
        {
            get
            {
                // Random.Range with int bounds excludes the upper bound, so this draws 0 to 7, one
                // value per hue group, each with a 1/8 chance.
                int rnd = Random.Range(0, 8);
                if (rnd == 0)
                {
                    // The second draw reuses rnd. Five reds share the red group's 1/8, so each has
                    // a 1/40 chance overall.
                    rnd = Random.Range(0, 5);

                    if (rnd == 0)
                        return Red.Bright;
                    if (rnd == 1)
                        return Red.Burgandy;
                    if (rnd == 2)
                        return Red.Desire;
                    if (rnd == 3)
                        return Red.Ferrari;
                    if (rnd == 4)
                        return Red.Indian;
                }
                else if (rnd == 1)
                {
                    // There are six greens, each with a 1/48 chance overall.
                    rnd = Random.Range(0, 6);

                    if (rnd == 0)
                        return Green.Emerald;
                    if (rnd == 1)
                        return Green.Hunter;
                    if (rnd == 2)
                        return Green.Jade;
                    if (rnd == 3)
                        return Green.Mint;
                    if (rnd == 4)
                        return Green.Paris;
                    if (rnd == 5)
                        return Green.Sacramento;
                }
                else if (rnd == 2)
                {
                    // There are five blues, each with a 1/40 chance overall.
                    rnd = Random.Range(0, 5);

                    if (rnd == 0)
                        return Blue.Azure;
                    if (rnd == 1)
                        return Blue.Baby;
                    if (rnd == 2)
                        return Blue.Cornflower;
                    if (rnd == 3)
                        return Blue.Olympic;
                    if (rnd == 4)
                        return Blue.Sapphire;
                }
                else if (rnd == 3)
                {
                    // This and each group below has three colours, giving each one a 1/24 chance
                    // overall.
                    rnd = Random.Range(0, 3);

                    if (rnd == 0)
                        return Magenta.Creamy;
                    if (rnd == 1)
                        return Magenta.HotPink;
                    if (rnd == 2)
                        return Magenta.Ruby;
                }
                else if (rnd == 4)
                {
                    rnd = Random.Range(0, 3);

                    if (rnd == 0)
                        return Yellow.Cyber;
                    if (rnd == 1)
                        return Yellow.Dijon;
                    if (rnd == 2)
                        return Yellow.Royal;
                }
                else if (rnd == 5)
                {
                    rnd = Random.Range(0, 3);

                    if (rnd == 0)
                        return White.Envelope;
                    if (rnd == 1)
                        return White.Natural;
                    if (rnd == 2)
                        return White.Parchment;
                }
                else if (rnd == 6)
                {
                    rnd = Random.Range(0, 3);

                    if (rnd == 0)
                        return Black.Duron;
                    if (rnd == 1)
                        return Black.Gunmetal;
                    if (rnd == 2)
                        return Black.Off;
                }
                else if (rnd == 7)
                {
                    rnd = Random.Range(0, 3);

                    if (rnd == 0)
                        return Grey.Battleship;
                    if (rnd == 1)
                        return Grey.Dolphin;
                    if (rnd == 2)
                        return Grey.Titanium;
                }

                // This is the fallback return after the branch chain.
                return White.Envelope;
            }
        }
    }
}
