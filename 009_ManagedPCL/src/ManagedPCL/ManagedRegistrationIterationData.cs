using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using ValneZa;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged Class NativeIterationDataReader* from Managed .Net code
	/// (it actually you hiding the class, it is storing as much data inside isself as it wants)
	/// </summary>
	public class ManagedRegistrationIterationData:
		IDisposable
	{
		/// <summary>
		/// Owned by this wrapper and nulled after deletion.
		/// </summary>
		private unsafe NativeIterationDataReader* mData;

		/// <summary>
		/// Reads the iteration data file iFileName; not readable when it cannot be opened.
		/// </summary>
		public unsafe ManagedRegistrationIterationData(string iFileName)
		{
			mData = new NativeIterationDataReader().Init(iFileName);
		}

		/// <summary>
		/// This class has no finalizer, so the native reader is freed only when Dispose is called.
		/// </summary>
		private void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		private unsafe void CleanUpManagedResources()
		{
			if(mData != null)
			{
				// The pointer is nulled after the delete, so calling Dispose again does nothing.
				NativeIterationDataReader* aReaderPointer = mData;
				aReaderPointer->delete(aReaderPointer);
				mData = null;
			}
			GC.KeepAlive(this);
		}

		#region public Methods
		/// <summary>
		/// Returns false after Dispose instead of dereferencing null.
		/// </summary>
		public unsafe bool IsReadable()
		{
			if(mData != null)
			{
				bool aReadable = mData->IsReadable();
				// Keeps this object alive until the native call has returned.
				GC.KeepAlive(this);
				return aReadable;
			}
			GC.KeepAlive(this);
			return false;
		}
		#endregion

		#region ManagedResources and destructors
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
