using System.Windows;
using System.Windows.Media.Media3D;

namespace SelriLia {
  /// <summary>
  /// This class wraps all of the data and functions you need to manage the UI
  /// representation of 3D data. For example, consider the job of producing
  /// 3D Images.
  /// This class packages all the data you need to get a 3D image: -
  /// Position
  /// - Focal Point
  /// - Up Direction (sideways and up and down all you need)
  /// - Works for Parallel (orthographic) and perspective mode
  /// - Field of view angles or measurements
  /// This class does not capture the size of the UI window. You need to do
  /// that yourself and deal with window resizing yourself. We have left room
  /// for this in the architecture.
  /// 
  /// Please be aware that we have not kept record of the units. If those 
  /// change, this thing breaks. But I don't expect that to change unless its 
  /// you find that you have to use this class with another implementation and would
  /// prefer a more generic way to use our classes.
  /// </summary>
  public static class View3DInfo {
    #region External Methods

    /// <summary>
    /// Builds a view from camera data given by the caller. Both rectangles get the same height and
    /// width, so either mode reports the same size. Clipping ranges start null.
    /// </summary>
    public static View3DInfo.I CreateViewInfoFromNavisworksData(
        Point3D focalPoint,
        Point3D position,
        bool isOrthographic,
        double? focalRectangleHeight,
        double? focalRectangleWidth,
        Vector3D upDirection) {

      View3DInfo.ViewMode currentViewMode =
          View3DInfo.ViewMode.Perspective;

      if (isOrthographic) {
        currentViewMode = View3DInfo.ViewMode.Orthographic;
      }

      // Separate instances for each mode, so setting one later does not change the other.
      FocalPointWindowRectangle orthoRectangle =
          new FocalPointWindowRectangle();

      orthoRectangle.Height = focalRectangleHeight;
      orthoRectangle.Width = focalRectangleWidth;

      FocalPointWindowRectangle perspectiveRectangle =
          new FocalPointWindowRectangle();

      perspectiveRectangle.Height = focalRectangleHeight;
      perspectiveRectangle.Width = focalRectangleWidth;

      View3DInfo.I theView =
          View3DInfo.Simple.Create(
              currentViewMode,
              focalPoint,
              upDirection,
              isOrthographic,
              position,
              orthoRectangle,
              perspectiveRectangle);

      return theView;
    }

    public static View3DInfo.I CreateViewInfoFromRevitData(
        Point3D iFocalPoint,
        Point3D iCameraPosition,
        bool iIsOrthographic,
        double? iFocalRectangleHeight,
        double? iFocalRectangleWidth,
        Vector3D iUpVector) {

      // The mode is always Orthographic here, whatever iIsOrthographic says. The assert only
      // reports a perspective camera; it does not change the result. The flag is still passed
      // through, so GetCurrentViewMode, which reads the flag, can disagree with the stored mode.
      View3DInfo.ViewMode currentViewMode = View3DInfo.ViewMode.Orthographic;

      CONTRACTS.Assert(
          iIsOrthographic,
          "Need to figure out how to handle perspective cameras.");

      FocalPointWindowRectangle orthoRectangle =
          new FocalPointWindowRectangle();

      orthoRectangle.Height = iFocalRectangleHeight;
      orthoRectangle.Width = iFocalRectangleWidth;

      FocalPointWindowRectangle perspectiveRectangle =
          new FocalPointWindowRectangle();

      perspectiveRectangle.Height = iFocalRectangleHeight;
      perspectiveRectangle.Width = iFocalRectangleWidth;

      View3DInfo.I theView =
          View3DInfo.Simple.Create(
              currentViewMode,
              iFocalPoint,
              iUpVector,
              iIsOrthographic,
              iCameraPosition,
              orthoRectangle,
              perspectiveRectangle);

      return theView;
    }

    #endregion

    #region Enums

    /// <summary>
    /// Allows us to simplify this class when the user needs to choose either ortho
    /// or perspective.
    /// </summary>
    public enum ViewMode {
      Orthographic,
      Perspective
    };

    #endregion

    #region Internal classes

    public abstract class Base : View3DInfo.I {
      #region External methods

      protected abstract View3DInfo.FocalPointWindowRectangle
          vGetSizeOfViewAtFocalDistanceOfCurrentViewType();

      protected abstract Point3D vGetFocalPoint();

      protected abstract Point3D vGetPosition();

      protected abstract Vector3D vGetUpDirection();

      protected abstract bool vIsTheCurrentViewInOrthographicMode();

      protected abstract
          View3DInfo.FocalPointWindowRectangle
          vGetSizeOfViewAtFocalDistanceInPerspectiveMode();

      protected abstract
          View3DInfo.FocalPointWindowRectangle
          vGetSizeOfViewAtFocalDistanceInOrthographicMode();

      protected abstract double? vGetCameraNearClippingRange();

      protected abstract double? vGetCameraFarClippingRange();

      #endregion

      #region Public Methods

      /// <summary>
      /// "IgnoreOffset" is a helper function. When it is set, the offset is
      /// not added to the focal point and position when you read them back.
      /// </summary>
      public bool IgnoreOffset {
        get {
          return mIgnoreOffset;
        }
      }

      public void SetIgnoreOffset(bool iValue) {
        mIgnoreOffset = iValue;
      }

      /// <summary>
      /// Null means no offset has been set. AddOffset then returns points unchanged.
      /// </summary>
      protected Point3D? Offset {
        get {
          return mOffset;
        }
      }
      #endregion

      #region - Public Methods -

      /// <summary>
      /// Gets the focal point, with the offset added unless IgnoreOffset is
      /// set.
      /// </summary>
      public Point3D GetFocalPoint() {
        Point3D focalPoint = this.vGetFocalPoint();
        focalPoint = this.AddOffset(focalPoint);

        return focalPoint;
      }

      /// <summary>
      /// Get Position - A Helper function. Gets the camera position, with the
      /// offset added unless IgnoreOffset is set.
      /// </summary>
      public Point3D GetPosition() {
        Point3D position = this.vGetPosition();
        position = this.AddOffset(position);

        return position;
      }

      /// <summary>
      /// Get Up Direction
      /// This can be information needed by a calling algorithm to know how
      /// to orient things to the user's 3D world view.
      /// </summary>
      public Vector3D GetUpDirection() {
        return this.vGetUpDirection();
      }
      #endregion

      #region - internal methods -

      /// <summary>
      /// Only inject the Offset once. At the end of all the calculations. As
      /// soon as you store the results of this call in a local, you cannot
      /// rely on IgnoreOffset to behave as expected.
      /// </summary>
      /// <param name="value"></param>
      public void SetOffset(Point3D value) {
        // Replaces any earlier offset; offsets do not add up.
        mOffset = new Point3D(value.X, value.Y, value.Z);
      }

      #endregion

      #region - Public Methods -

      /// <summary>
      /// This is a really essentail method. We need the information on what
      /// window size shows the current focal point. This is used to modify
      /// the user's view with new objects. Its is important that bthe window
      /// height phyically be the height of the focal point. In most 3D
      /// viewport systems, that property is always true. We assume it is true
      /// here.
      /// </summary>
      /// <param name="viewMode">
      /// the view mode you want to query. You can always just pass current
      /// mode. It is here because client code may goose the system to change
      /// states and then calculate this information without affecting the
      /// user's current view an possibly jumping around in the UI.
      /// </param>
      /// <returns>
      /// The *physical size* of a window surface which passes through the
      /// current head.
      /// </returns>
      public FocalPointWindowRectangle GetSizeOfViewAtFocalDistance(
          View3DInfo.ViewMode? viewMode) {

        // A null mode uses the rectangle for the stored view type. A given mode picks that
        // rectangle, whatever the current mode is.
        FocalPointWindowRectangle rectangle = null;

        if (!viewMode.HasValue) {
          rectangle = vGetSizeOfViewAtFocalDistanceOfCurrentViewType();
        } else {
          switch (viewMode.Value) {
            case ViewMode.Orthographic:
              rectangle = vGetSizeOfViewAtFocalDistanceInOrthographicMode();
              break;

            case ViewMode.Perspective:
              rectangle = vGetSizeOfViewAtFocalDistanceInPerspectiveMode();
              break;

            default:
              // Falls back to perspective so that callers still get a rectangle after the failure
              // is reported.
              CONTRACTS.Fail("unexpected value");
              // Just pick a value if we are not wrong.
              rectangle = vGetSizeOfViewAtFocalDistanceInPerspectiveMode();
              break;
          }
        }

        return rectangle;
      }

      public View3DInfo.ViewMode GetCurrentViewMode() {
        // Reads the orthographic flag, not the stored view type. The two can disagree, for example
        // with Revit data.
        bool isItOrtho = vIsTheCurrentViewInOrthographicMode();
        View3DInfo.ViewMode oViewMode;
        if (isItOrtho) {
          oViewMode = View3DInfo.ViewMode.Orthographic;
        } else {
          oViewMode = View3DInfo.ViewMode.Perspective;
        }

        return oViewMode;
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Adds the offset as a vector. Example: the point (1,2,3) with offset (10,0,0) gives
      /// (11,2,3).
      /// </summary>
      private Point3D AddOffset(Point3D input) {
        Point3D offsetTotal = input;

        if (!this.IgnoreOffset) {
          if (this.mOffset.HasValue) {
            offsetTotal = input + (Vector3D)this.mOffset.Value;
          }
        }

        return offsetTotal;
      }
      #endregion

      #region Private member methods

      /// <summary>
      /// Offsets Help us track transforms during a client execution. We just
      /// keep some of them around until we calculate the results. When we are
      /// done we re-inject them.
      /// </summary>
      private Point3D? mOffset = null;

      private bool mIgnoreOffset = false;

      #endregion

      #region - protected methods -

      protected Base() {
      }

      #endregion

      #region - Public Methods -

      public View3DInfo.I GetCopy() {
        // The copy reads values through the public getters, so the focal point and position keep
        // any offset applied, and the copy itself starts with no offset. The copy's current type
        // comes from the flag, not the stored mode.
        return View3DInfo.Simple.Create(this);
      }

      #endregion

      #region - Public Methods -

      public double? GetCameraFarClippingRange() {
        return this.vGetCameraFarClippingRange();
      }

      #endregion

      #region - Public Methods -

      public double? GetCameraNearClippingRange() {
        return this.vGetCameraNearClippingRange();
      }

      #endregion

      #region - Public Methods -

      public Vector3D GetLookDirection() {
        // Both ends carry the same offset, so it cancels out. The direction and GetFocalLength do
        // not depend on the offset.
        Vector3D direction = this.GetFocalPoint() - this.GetPosition();
        return direction;
      }

      public double GetFocalLength() {
        return this.GetLookDirection().Length;
      }

      #endregion
    }

    /// <summary>
    /// A clas that describes a rectangle on the focal point. Contains the
    /// width and the height of the focal rectangle.
    /// </summary>
    public class FocalPointWindowRectangle {
      /// <summary>
      /// The getter asserts that a value is set, but it still returns null if the assert does not
      /// stop execution.
      /// </summary>
      public double? Height {
        get {
          CONTRACTS.Assert(this.mHeight.HasValue, "must be defined previously");
          return this.mHeight;
        }

        set {
          this.mHeight = value;
        }
      }

      private double? mHeight = null;

      public double? Width {
        get {
          CONTRACTS.Assert(this.mWidth.HasValue, "must be defined previously");
          return this.mWidth;
        }

        set {
          this.mWidth = value;
        }
      }

      private double? mWidth = null;
    }

    /// <summary>
    /// This class exists to hid the concrete class from the compilation
    /// units. Just a simplification so that for now you use "new" to
    /// 'instantiate'.
    /// </summary>
    static class Simple {
      /// <summary>
      /// Copies from any I, including the near and far clipping ranges. The other overload leaves
      /// both ranges null.
      /// </summary>
      public static View3DInfo.I Create(View3DInfo.I iToCopyFrom) {
        return new Concrete(iToCopyFrom);
      }

      public static View3DInfo.I Create(
          View3DInfo.ViewMode iCurrentViewType,
          Point3D iFocalPoint,
          Vector3D iUpDirection,
          bool iIsCurrentModeOrthoGraphic,
          Point3D iPosition,
          FocalPointWindowRectangle iSizeOfViewAtFocalDistanceInOrthographicMode,
          FocalPointWindowRectangle iSizeOfViewAtFocalDistanceInPerspectiveMode) {
        return new Concrete(
                iCurrentViewType,
                iFocalPoint,
                iUpDirection,
                iIsCurrentModeOrthoGraphic,
                iPosition,
                iSizeOfViewAtFocalDistanceInOrthographicMode,
                iSizeOfViewAtFocalDistanceInPerspectiveMode);
      }

      private class Concrete : View3DInfo.Base {
        private View3DInfo.ViewMode mCurrentViewType;

        private double? mFarClippingRange;

        private Point3D mFocalPoint;

        private Vector3D mUpDirection;

        private bool mIsCurrentModeOrthoGraphic;

        private double? mNearClippingRange;

        private Point3D mPosition;

        private View3DInfo.FocalPointWindowRectangle mSizeOfViewAtFocalDistanceInOrthographicMode;

        private View3DInfo.FocalPointWindowRectangle mSizeOfViewAtFocalDistanceInPerspectiveMode;

        public Concrete(View3DInfo.I iToCopyFrom) {
          this.mFocalPoint = iToCopyFrom.GetFocalPoint();
          this.mPosition = iToCopyFrom.GetPosition();
          this.mSizeOfViewAtFocalDistanceInOrthographicMode =
              iToCopyFrom.GetSizeOfViewAtFocalDistance(ViewMode.Orthographic);
          this.mSizeOfViewAtFocalDistanceInPerspectiveMode =
              iToCopyFrom.GetSizeOfViewAtFocalDistance(ViewMode.Perspective);
          this.mCurrentViewType = iToCopyFrom.GetCurrentViewMode();
          this.mUpDirection = iToCopyFrom.GetUpDirection();
          this.mNearClippingRange = iToCopyFrom.GetCameraNearClippingRange();
          this.mFarClippingRange = iToCopyFrom.GetCameraFarClippingRange();
          

          // The flag is derived from the copied mode, so in a copy the flag and the mode always
          // agree.
          if (this.mCurrentViewType == ViewMode.Orthographic) {
            this.mIsCurrentModeOrthoGraphic = true;
          } else {
            this.mIsCurrentModeOrthoGraphic = false;
          }
        }

        public Concrete(
            View3DInfo.ViewMode iCurrentViewType,
            Point3D iFocalPoint,
            Vector3D iUpDirection,
            bool iIsCurrentModeOrthoGraphic,
            Point3D iPosition,
            FocalPointWindowRectangle iSizeOfViewAtFocalDistanceInOrthographicMode,
            FocalPointWindowRectangle iSizeOfViewAtFocalDistanceInPerspectiveMode) {

          this.mCurrentViewType = iCurrentViewType;
          this.mFocalPoint = iFocalPoint;
          this.mUpDirection = iUpDirection;
          this.mIsCurrentModeOrthoGraphic = iIsCurrentModeOrthoGraphic;
          this.mPosition = iPosition;
          this.mSizeOfViewAtFocalDistanceInOrthographicMode = iSizeOfViewAtFocalDistanceInOrthographicMode;
          this.mSizeOfViewAtFocalDistanceInPerspectiveMode = iSizeOfViewAtFocalDistanceInPerspectiveMode;
          this.mFarClippingRange = null;
          this.mNearClippingRange = null;
        }

        protected override double? vGetCameraFarClippingRange() {
          return this.mFarClippingRange;
        }

        protected override double? vGetCameraNearClippingRange() {
          return this.mNearClippingRange;
        }

        protected override Point3D vGetFocalPoint() {
          return this.mFocalPoint;
        }

        protected override Point3D vGetPosition() {
          return this.mPosition;
        }

        protected override View3DInfo.FocalPointWindowRectangle vGetSizeOfViewAtFocalDistanceInOrthographicMode() {
          return this.mSizeOfViewAtFocalDistanceInOrthographicMode;
        }

        protected override View3DInfo.FocalPointWindowRectangle vGetSizeOfViewAtFocalDistanceInPerspectiveMode() {
          return this.mSizeOfViewAtFocalDistanceInPerspectiveMode;
        }

        protected override View3DInfo.FocalPointWindowRectangle vGetSizeOfViewAtFocalDistanceOfCurrentViewType() {
          if (this.mCurrentViewType == View3DInfo.ViewMode.Orthographic) {
            return this.mSizeOfViewAtFocalDistanceInOrthographicMode;
          } else {
            return this.mSizeOfViewAtFocalDistanceInPerspectiveMode;
          }
        }

        protected override Vector3D vGetUpDirection() {
          return this.mUpDirection;
        }

        protected override bool vIsTheCurrentViewInOrthographicMode() {
          return this.mIsCurrentModeOrthoGraphic;
        }
      }
    }

    /// <summary>
    /// This interface restricts us to the generation of the interface only
    /// in this file. As a result, the mirror image is only created by the
    /// classes architected specifically.
    /// </summary>
    public interface I : View3DInfo.IRO {
      #region Interface View3DInfo.I

      void SetOffset(Point3D value);

      void SetIgnoreOffset(bool iValue);

      #endregion
    }

    /// <summary>
    /// A simple Read Only interface.
    /// </summary>
    public interface IRO {
      #region Interface View3DInfo.IRO

      Point3D GetPosition();

      Point3D GetFocalPoint();

      Vector3D GetUpDirection();

      Vector3D GetLookDirection();

      double GetFocalLength();

      FocalPointWindowRectangle GetSizeOfViewAtFocalDistance(
            View3DInfo.ViewMode? viewMode = null);

      View3DInfo.ViewMode GetCurrentViewMode();

      View3DInfo.I GetCopy();

      double? GetCameraNearClippingRange();

      double? GetCameraFarClippingRange();

      #endregion
    }

    #endregion
  }
}
