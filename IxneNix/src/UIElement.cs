/*
 * Holds a window together with an integer index that must be given at construction.
 */
using System.Windows;

namespace IxneNix
{
    public class UIElement
    {
        public Window window;

        public int index;
        private UIElement() { }
        public UIElement(int index)
        {
            this.index = index;
        }
    }



}
