using System;
using System.Linq;
using System.Runtime.InteropServices;

using ValneZa;
using System.Windows.Media.Media3D;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged Class ClosestPointCalculator* from Managed .Net code
	/// (it actually you hiding the class, it is storing as much data inside isself as it wants)
	/// </summary>
	public class ManagedElementPointClashCalculator: IDisposable
	{
		/// <summary>
		/// A null value means there is no native calculator, either never set or already deleted.
		/// </summary>
		unsafe ClosestPointCalculator* mUnManagedElementPointClashCalculator = null;
		System.Windows.Media.Media3D.Vector3D mShiftToLocalCoords;
		Point3D mLocalOrigin;

		#region Destructors and Init and Dispose
		public unsafe ManagedElementPointClashCalculator()
		{
			mUnManagedElementPointClashCalculator = new ClosestPointCalculator().Init();
		}

		~ManagedElementPointClashCalculator() 
		{
			CleanUpUnmanagedResources();
		}

		void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		/// <summary>
		/// Use the IDisposable interface so that we can know when we
		/// need to delete the unmanaged resources
		/// In .Net Garbage Collection world you really aren't supposed to delete
		/// </summary>
		/// <param name="disposing"></param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]  
		protected virtual void Dispose( bool disposing )
		{
			if(disposing)
			{
				unsafe
				{
					CleanUpManagedResources();
				}
			}
			else
			{
				CleanUpUnmanagedResources();
			}
		}

		unsafe void CleanUpManagedResources()
		{
			if(mUnManagedElementPointClashCalculator != null)
			{
				// The pointer is nulled after the delete, so a repeated Dispose, or the finalizer
				// after Dispose, does nothing.
				ClosestPointCalculator* aClosestPointCalculator_Unmanaged_Temp = mUnManagedElementPointClashCalculator;
				aClosestPointCalculator_Unmanaged_Temp->delete(aClosestPointCalculator_Unmanaged_Temp);
				mUnManagedElementPointClashCalculator = null;
			}
			// Stops the finalizer from running on another thread while the delete is in progress.
			GC.KeepAlive(this);
		}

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


		public void Calculate()
		{
		}

		/// <summary>
		/// Call only before Dispose. The native pointer is dereferenced directly.
		/// </summary>
		public unsafe int GetNumberOfMeshPoints()
		{
			int aValue = mUnManagedElementPointClashCalculator->GetNumberOfOutputMeshPoints();
			// Keeps this object alive until the native call returns. Otherwise the finalizer could
			// delete the calculator while it is still being read.
			GC.KeepAlive(this);
			return aValue;
		}
	}
}
