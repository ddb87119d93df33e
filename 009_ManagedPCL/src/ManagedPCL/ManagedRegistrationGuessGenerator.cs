using System;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using ValneZa;

namespace ManagedPCL
{
	/// <summary>
	/// A class who hides the unmanaged Class RegistrationTransformGuessGenerator* from Managed .Net code
	/// </summary>
	public class ManagedRegistrationGuessGenerator:
		IDisposable
	{
		#region mMembers
		/// <summary>
		/// Created in the constructor and deleted by Dispose or the finalizer. It is null
		/// afterwards.
		/// </summary>
		unsafe RegistrationTransformGuessGenerator* mNativeObject = null;
		Action mDoRotationalWorkMethod = null;
		Matrix3D? mSingleGuessOverride = null;
		#endregion mMembers

		public unsafe ManagedRegistrationGuessGenerator()
		{
			// Every instance starts with its own native generator.
			mNativeObject  = new RegistrationTransformGuessGenerator().Init();
			GC.KeepAlive(this);
		}

		#region Destructor and Dispose

		~ManagedRegistrationGuessGenerator()
		{
			CleanUpUnmanagedResources();
		}

		void CleanUpUnmanagedResources()
		{
			CleanUpManagedResources();
		}

		unsafe void CleanUpManagedResources()
		{
			if(mNativeObject != null)
			{
				RegistrationTransformGuessGenerator* aTemp = mNativeObject;
				aTemp->delete(aTemp);
				mNativeObject = null;
			}
			GC.KeepAlive(this);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			// Both branches run the same cleanup.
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

			// This object will be cleaned up by the Dispose method. 
			// Therefore, you should call GC.SupressFinalize to 
			// take this object off the finalization queue 
			// and prevent finalization code for this object 
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Kept only on the managed side. Being nullable lets "no override" be told apart from any
		/// matrix, including identity.
		/// </summary>
		public void SetSingleGuessOverride(Matrix3D iTransform)
		{
			mSingleGuessOverride = iTransform;
		}

		/// <summary>
		/// The null check makes this a no-op after Dispose instead of a crash.
		/// </summary>
		public unsafe void SetDoRotationalHistogramming(bool iValue)
		{
			RegistrationTransformGuessGenerator* aPtr = mNativeObject;
			if(aPtr != null)
			{
				aPtr->SetDoRotationalHistogramming(iValue);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Both pointers must refer to writable native storage that the caller owns.
		/// </summary>
		unsafe void ConvertMatrix(Matrix3D iMatrix, NativeMatrixArray* iMatrixArray, double* iTranslation)
		{
			ManagedTransformConverter.Convert(iMatrix, iMatrixArray, iTranslation);
		}

	}

}
