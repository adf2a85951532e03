/*
 * Forces a WPF element to re-render by writing a changing integer into an attached property marked
 * AffectsRender.
 */
using System.Windows;
using System.Windows.Media;
 
namespace Mapper.HelperCode
{
	public class RenderingHelper : DependencyObject
	{
		public static readonly DependencyProperty ForceRerenderProperty
			= DependencyProperty.RegisterAttached("ForceRerender", typeof(int), typeof(RenderingHelper),
				new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
 
		public static int GetForceRerender(DependencyObject obj)
		{
			return (int)obj.GetValue(ForceRerenderProperty);
		}
 
		public static void SetForceRerender(DependencyObject obj, int value)
		{
			obj.SetValue(ForceRerenderProperty, value);
		}
 
		private static int s_last = 0;
 
		public static void InvalidateRender(Visual target)
		{
			// The static counter rises on every call, so successive calls store different values.
			SetForceRerender(target, s_last++);
		}
	}
}
