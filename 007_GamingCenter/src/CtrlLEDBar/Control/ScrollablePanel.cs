/*
 * A StackPanel that reports its desired size as the first child's MinWidth and MinHeight, whatever
 * size the children measure at. Only the first child is arranged, and it is stretched to the full
 * final size. The panel needs at least one child, because Children[0] throws otherwise.
 */
using System.Windows;
using System.Windows.Controls;
namespace GamingCenter.CtrlLEDBar.Control
{
    public class ScrollablePanel : StackPanel
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            // The base measure still runs so the children get measured, but its size is replaced
            // below.
            size = base.MeasureOverride(constraint);
            size.Height = (double)Children[0].GetValue(MinHeightProperty);
            size.Width = (double)Children[0].GetValue(MinWidthProperty);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = new Size();
            size.Width = 0;
            size.Height = 0;
            size.Width = finalSize.Width;
            size.Height = finalSize.Height;
            // SetCurrentValue forces the width without replacing a binding or style that sets
            // Width.
            Children[0].SetCurrentValue(WidthProperty, size.Width);
            Children[0].Arrange(new Rect(new Point(), size));
            return size;


        }
    }
}
