/*
 * Carries the index of the tapped keyboard key to KeyTapped handlers.
 */
using System;

namespace Dorvonia.Windows.Controls
{
    public class KeyTappedEventArgs : EventArgs
    {
        public int Key;

        public KeyTappedEventArgs(int key)
        {
            Key = key;
        }
    }
}
