// Stand-in for the game's settings-page layout. No renderer can be had, so each row is drawn as a
// line of text on the console, and the input is the labels the user clicked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public class Listing_Standard
    {
        /// <summary>
        /// The labels the user clicked; the host fills it. The first row that shows a label takes
        /// its click.
        /// </summary>
        public static readonly HashSet<string> Clicks = new HashSet<string>();

        public void Begin(Rect rect)
        {
        }

        public void End()
        {
        }

        public void Label(string label) => Console.WriteLine(label);

        public void GapLine() => Console.WriteLine(new string('-', 40));

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            if (Clicks.Remove(label))
                checkOn = !checkOn;
            Console.WriteLine((checkOn ? "[x] " : "[ ] ") + label + (tooltip == null ? "" : "  (" + tooltip + ")"));
        }

        public bool ButtonText(string label)
        {
            Console.WriteLine("< " + label + " >");
            return Clicks.Remove(label);
        }
    }
}
