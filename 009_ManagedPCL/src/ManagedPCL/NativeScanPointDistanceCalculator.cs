/*
 * Owns one native VerityScanPointDistanceCalculator, which the constructor creates and Dispose
 * deletes.
 */
using System;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged Class VerityScanPointDistanceCalculator* from Managed .Net code
	/// </summary>
	public class NativeScanPointDistanceCalculator:
		IDisposable
	{
		unsafe VerityScanPointDistanceCalculator* mNative = null;

		public unsafe NativeScanPointDistanceCalculator()
		{
			mNative = new VerityScanPointDistanceCalculator().Init();
			GC.KeepAlive(this);
		}

		void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		unsafe void CleanUpManagedResources()
		{
			// mNative is copied into aTemp, and the field is set to null after the delete, so a
			// second call finds null and skips deleting again.
			if(mNative != null)
			{
				VerityScanPointDistanceCalculator* aTemp = mNative;
				aTemp->delete(aTemp);
				mNative = null;
			}
			GC.KeepAlive(this);
		}

		#region Dispose
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			// Both branches run the same cleanup, so the native object is deleted whether
			// disposing is true or false.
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
