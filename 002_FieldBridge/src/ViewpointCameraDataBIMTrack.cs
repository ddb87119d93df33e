/*
 * Builds a viewpoint camera whose field-of-view angle comes from the focal window and the focal
 * length. Create hides the private subclass behind the read-only interface, and the base class
 * holds the camera inputs.
 */
using System;
using SelriLia;
using ValneZa;

namespace FieldBridge
{
	public class ViewpointCameraDataBIMTrack  
	{
		public static ViewpointCameraData.IRO Create(View3DInfo.I iCameraInfo, Units iTargetUnit, Product.I iProduct)
		{
			return new ConcreteViewPointCameraDataBIMTrack(iCameraInfo, iTargetUnit, iProduct);
		}

		private class ConcreteViewPointCameraDataBIMTrack : ViewpointCameraData.GenericViewPoint
		{
			public ConcreteViewPointCameraDataBIMTrack( View3DInfo.I iCameraInfo, Units iTargetUnit, Product.I iProduct) : base(iCameraInfo, iTargetUnit, iProduct) { }

			protected override double vGetFullAngleFieldOfView()
			{
				double lfov;
				View3DInfo.FocalPointWindowRectangle focalWindow = GetFocalWindowInModelUnit();
				// The angle uses the larger side of the window. When height equals width, the
				// width branch runs and gives the same value.
				if (focalWindow.Height.Value > focalWindow.Width.Value) {
					lfov = Math.Atan2(focalWindow.Height.Value, GetCameraInfo().GetFocalLength());
				} else {
					// The result is in radians. For example, width 4, height 3 and focal length 4
					// give Atan2(4, 4), about 0.785.
					lfov = Math.Atan2(focalWindow.Width.Value, GetCameraInfo().GetFocalLength());
				}
				return lfov;
			}
		}
	}
}
