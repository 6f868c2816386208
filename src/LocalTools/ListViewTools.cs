/*
 * Finds the index of the list-view item under a pointer. The caller passes a delegate that gives
 * the pointer position relative to an element, and each item container is tested in order until
 * one's bounds contain that point.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elvatec.Deploy.LocalTools
{
    public static class ListViewTools
    {
        public delegate Point GetPositionDelegate(IInputElement element);   

        public static Int32 GetCurrentIndex(GetPositionDelegate getPosition, ListView listView)
        {
            // Items are scanned from the top, so the first container whose bounds contain the
            // point wins; -1 means no container matched.
            for (int i = 0; i < listView.Items.Count; ++i)
            {
                if (IsMouseOverTarget(GetListViewItem(i, listView), getPosition)) return i;
            }
            return -1;
        }

        private static ListViewItem GetListViewItem(int index, ListView listView)
        {
            // Until containers have been generated, this returns null and every item then counts
            // as not under the pointer.
            if (listView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return null;
            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private static Boolean IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            try
            {
                if (target == null) return false;
                // Both the bounds and the position are in the target's own coordinates, so they
                // can be compared directly.
                Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
                Point mousePos = getPosition((IInputElement)target);
                return bounds.Contains(mousePos);
            }
            catch (Exception)
            {
                // Any failure during the test is treated as "not over this item".
                return false;
            }
        }
    }
}
