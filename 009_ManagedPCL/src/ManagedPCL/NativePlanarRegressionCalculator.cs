/*
 * Empty public class that declares no fields, methods or state.
 */
using System.Windows.Media.Media3D;
using ValneZa;

namespace ManagedPCL
{
	public class NativePlanarRegressionCalculator
	{
	}
}
