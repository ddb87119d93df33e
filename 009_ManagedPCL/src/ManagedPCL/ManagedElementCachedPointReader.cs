using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using ValneZa;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged class ElementCachedPointReader from managed code,
	/// So that managed code can access it nicely.
	/// </summary>
	public class ManagedElementCachedPointReader:
		IDisposable
	{
		/////////////////////////
		//Member Variables
		/////////////////////////
		unsafe ElementCachedPointReader* mReader ;
		/// <summary>
		/// Held for the lifetime of this wrapper. Nothing in this class frees it.
		/// </summary>
		HeatMapLengthToColorScalarMapper.IRO mDistanceToColorConverter;
		ConvertFromLengthToColorAction mAction;


		/////////////////////////
		//Member Methods
		////////////////////////
		//Destructor and Finalizer.  
		~ManagedElementCachedPointReader() 
		{	
			// The finalizer frees the native reader as well, so a reader that is never disposed is
			// still deleted eventually.
			CleanUpUnmanagedResources();
		}

		void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		unsafe void CleanUpManagedResources()
		{
			if(mReader != null)
			{
				// The pointer is nulled after the delete, so Dispose followed by the finalizer, or
				// a second Dispose, skips the delete.
				ElementCachedPointReader* aReaderPointer = mReader;
				aReaderPointer->delete(aReaderPointer);
				mReader = null;
			}
			// Keeps this object reachable until the native delete has finished.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Rounds to the nearest float, so 0.1 becomes 0.100000001. Values beyond float range
		/// become infinity instead of throwing.
		/// </summary>
		static float FloatFromDouble(double iValue)
		{
			return System.Convert.ToSingle(iValue);
		}

		#region IDisposable Members

		/// <summary>
		/// Use the IDisposable interface so that we can know when we
		/// need to delete the unmanaged resources
		/// In .Net Garbage Collection world you really aren't supposed to delete
		/// </summary>
		/// <param name="disposing"></param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]  
		protected virtual void Dispose(bool disposing)
		{
			// Both branches reach the same native delete.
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
		/// Explicit call for cleaning up unmanaged resources
		/// It's not technically required, though this is probably one of the cases 
		/// where we might need to.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}
