/*
 * Holds registration settings as int-keyed values in three separate dictionaries, one each for
 * bool, int and double, with public static fields naming the keys.
 */
using System.Collections.Generic;

namespace ManagedPCL
{
	/// <summary>
	/// Mirror of the Native RegistrationProcessParameters, hides that unamanaged object
	/// </summary>
	public class ManagedRegistrationProcessParameters
	{
		/// <summary>
		/// Each instance builds its own empty dictionaries, so settings are never shared between
		/// parameter objects.
		/// </summary>
		public ManagedRegistrationProcessParameters()
		{
			mKeyValueBools = new Dictionary<int, bool>();
			mKeyValueInts = new Dictionary<int, int>();
			mKeyValueDoubles = new Dictionary<int, double>();
		}
		#region private members
		/// <summary>
		/// The three maps are independent, so one key number can hold a bool, an int and a double
		/// at the same time without clashing.
		/// </summary>
		Dictionary<int, bool> mKeyValueBools;
		Dictionary<int, int> mKeyValueInts;
		Dictionary<int, double> mKeyValueDoubles;
		#endregion

		#region static keys
		/// <summary>
		/// Key to define how much heat mapping we want to do
		/// </summary>
		public static int HeatMapKey = 1;
		/// <summary>
		/// Keys are declared out of numeric order (PERFORM_PULL is 7 but follows 8). Every value in
		/// this list is distinct, so a new key needs a number not used here.
		/// </summary>
		public static int ExpensiveHeatMapKey = 2;
		public static int WriteTimingsKey = 3;
		public static int WriteSpringFilesKey = 4;
		public static int UseCorrectedClosestpointOnTriangle = 8;
		public static int PERFORM_PULL = 7;
		public static int IS_MOBILE_DATA = 10;
		/// <summary>
		/// These are static fields rather than constants, so assigning one changes the key seen by
		/// every instance.
		/// </summary>
		public static int NUMBER_OF_MINIMIZATIONLOOPS = 6; 
		public static int WRITE_PULL_DEBUG_INFO = 9;
		public static int AREA_OF_MOBILEMESH_GRIDPOINT = 11;
		public static int RESTRICT_SPRING_ALONG_TRIANGLE_NORMAL = 13;
		public static int DISTANCE_TO_RESTRICT_SPRING_LENGTHS_TO = 14;
		public static int CHECK_FOR_EXTRA_ICPROTATION = 15;
		public static int CONVERGE_TRANSLATION_WITH_HISTOGRAMS_ADJUST_GUESS = 12;
		public static int CONVERGE_TRANSLATION_WITH_HISTOGRAMS_FINE_CONVERGE = 16;
		public static int DO_COVERAGE_CALCULATION = 17;
		public static int DO_PLANAR_REGRESSION_STEP = 18;
		public static int COMPARE_SCORE_OF_PLANAR_REGRESSION_RESULT = 19;
		public static int CHANGE_RANDOM_NUMBER_SEED = 20;
		public static int FILTER_SPRINGS_BEFORE_ICP = 21;
		public static int TURN_OFF_SCORING_COMPARISONS_DURING_CONVERGENCE = 22;
		public static int PLANAR_DISTANCE_CUTOFF = 23;
		public static int MAKE_SCORE_SENSITIVE_INSIDE_TOLERANCE = 24;
		public static int REQUIRE_ONLY_ONE_SCORE_INCREASE_TO_EXIT_CONVERGENCE = 25;
		public static int MAXIMUM_NUMBER_OF_POINTS = 26;
		public static int INCREASE_THE_NUMBER_OF_POINTS_USED_IN_MOBILE_FIT = 28;
		public static int IMPROVED_METHOD_FOR_DECIMATING_THE_NUMBER_OF_SPLATS = 29;
		public static int INCREASED_NUMBER_OF_POINTS_USED_FOR_FITTING = 30;
		#endregion

	}
}
