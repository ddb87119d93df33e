using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace ManagedPCL
{
	/// <summary>
	/// Wraps a pointer supplied by the caller. Both cleanup methods are empty, so Dispose never
	/// frees the native collection. Ownership stays with whoever created it.
	/// </summary>
	public class NativeSpringCollection:
		IDisposable
	{
		unsafe SpringCollectionWrapper* mNative;
		Point3D mLocalOffset;

		/// <summary>
		/// Only the pointer is copied. The caller's native collection must outlive this wrapper.
		/// </summary>
		public unsafe NativeSpringCollection(SpringCollectionWrapper* iNative, Point3D iLocalOffset)
		{
			mNative = iNative;
			mLocalOffset = iLocalOffset;
		}

		/// <summary>
		/// Deliberately does nothing, since this wrapper does not own the native object.
		/// </summary>
		private void CleanUpUnmanagedResources()
		{
		}

		private void CleanUpManagedResources()
		{
		}

		#region Dispose
		/// <summary>
		/// Use the IDisposable interface so that we can know when we
		/// need to delete the unmanaged resources
		/// In .Net Garbage Collection world you really aren't supposed to delete
		/// </summary>
		/// <param name="disposing"></param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				CleanUpManagedResources();
			}
			else
			{
				CleanUpUnmanagedResources();
			}
		}

		/// <summary>
		/// Interface function for explicit calls.
		/// It's not technically required, though this is probably the only place in the .Net world
		/// where we might need to.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);

			// This object will be cleaned up by the Dispose method. 
			// Therefore, you should call GC.SupressFinalize to 
			// take this object off the finalization queue 
			// and prevent finalization code for this object 
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
		#endregion

	}
}
