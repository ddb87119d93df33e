using System;
using System.Linq;
using System.Runtime.InteropServices;
using ValneZa;
using System.Windows.Media.Media3D;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged Class NativePCLRegistrationEngine* from Managed .Net code
	/// (it actually you hiding the class, it is storing as much data inside isself as it wants)
	/// </summary>
	public class ManagedPCLRegistrationEngine: IDisposable
	{
		#region private data

		/// <summary>
		/// Owned by this wrapper. It is null once cleanup has run.
		/// </summary>
		unsafe NativePCLRegistrationEngine* mUnmanagedRegistrationEngine = null;

		/// <summary>
		/// The transform where we re-calculate all our values around (It's the default constructor value for a Media3D::Point3d)
		/// </summary>
		Point3D mLocalOrigin;

		/// <summary>
		/// The transform that the clusters were shifted by to convert them into local coords -- 
		/// we keep this around so that we can get transforms back out of the registration process in
		/// Global coords
		/// </summary>
		Vector3D mShiftToLocalCoords;
		#endregion

		#region Functions to compute the 8point algorithm, to see if we can improve our results

		/// <summary>
		/// Managed callback, kept together with the delegate below.
		/// </summary>
		Func<RegistrationTransform, bool> mMethodToCalculateInTolerance;

		/// <summary>
		/// Stored in a field so the delegate stays reachable for as long as this engine does.
		/// </summary>
		FunctionForDeterminingIfWeDoASweepOfICP mMethodPassedToNative;
		#endregion


		#region functions to perform planar regression fit
		/// <summary>
		/// Managed planar regression routine. It is paired with the delegate field below.
		/// </summary>
		Func<NativeSpringCollection, Matrix3D> mMethodToDoPlanarRegressionFit;

		/// <summary>
		/// Kept as a field for the same reason as the sweep delegate: it must remain reachable
		/// while this engine exists.
		/// </summary>
		PlanarRegressionFunction mMethodPassedToNative_PlanarRegression;
		#endregion

		public unsafe ManagedPCLRegistrationEngine()
		{
			mUnmanagedRegistrationEngine = new NativePCLRegistrationEngine().Init();
		}

		/// <summary>
		/// Default Destructor for ManagedPCLRegistrationEngine 
		/// </summary>
		~ManagedPCLRegistrationEngine() 
		{
			CleanUpUnmanagedResources();
		}

		void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		unsafe void CleanUpManagedResources()
		{
			if(mUnmanagedRegistrationEngine != null)
			{
				// The pointer is nulled after the delete, so cleanup can run more than once
				// without a second delete.
				NativePCLRegistrationEngine* aTemp = mUnmanagedRegistrationEngine;
				aTemp->delete(aTemp);
				mUnmanagedRegistrationEngine = null;
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Only valid before Dispose. The pointer is used without a null check.
		/// </summary>
		public unsafe void SetBoundingBoxDimensions(double iX, double iY, double iZ)
		{
			mUnmanagedRegistrationEngine->SetBoundingBoxDimensions(iX, iY, iZ);
			// Keeps this object alive until the native call returns, so the finalizer cannot
			// delete the engine mid-call.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Same precondition as SetBoundingBoxDimensions: the engine must not have been disposed.
		/// </summary>
		public unsafe void Clear()
		{
			mUnmanagedRegistrationEngine->Clear();
			GC.KeepAlive(this);
		}

		#region Dispose
		/// <summary>
		/// Use the IDisposable interface so that we can know when we
		/// need to delete the unmanaged resources
		/// In .Net Garbage Collection world you really aren't supposed to delete
		/// </summary>
		/// <param name="disposing"></param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose( bool disposing )
		{
			// Both branches end in the same native delete.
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
