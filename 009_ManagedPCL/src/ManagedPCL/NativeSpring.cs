/*
 * Wraps a native MELROZOPullSpring pointer supplied by the caller, together with a Point3D local
 * offset. Dispose deletes that native spring, so this wrapper takes ownership of it.
 */
using System;
using System.Windows.Media.Media3D;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged Class MELROZOPullSpring* from Managed .Net code
	/// </summary>
	public class NativeSpring:
		IDisposable
	{
		unsafe MELROZOPullSpring* mNative;
		Point3D mLocalOffset;

		/// <summary>
		/// After passing iNativeSpring here, the caller must not delete it, because disposing this
		/// wrapper deletes it.
		/// </summary>
		public unsafe NativeSpring(MELROZOPullSpring* iNativeSpring, Point3D iLocalOffset)
		{
			mNative = iNativeSpring;
			mLocalOffset = iLocalOffset;
		}

		void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		unsafe void CleanUpManagedResources()
		{
			if(mNative != null)
			{
				MELROZOPullSpring* aTemp = mNative;
				aTemp->delete(aTemp);
				mNative = null;
			}
			// KeepAlive keeps this object reachable until the native delete above has finished.
			GC.KeepAlive(this);
		}

		#region Dispose
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				CleanUpManagedResources();
			}
			else
			{
				CleanUpManagedResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
