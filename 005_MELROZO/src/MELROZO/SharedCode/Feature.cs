/*
 * Gives each licensed feature an identity made of a display name and an integer id, exposed as a
 * fixed set of static instances. Feature does not override Equals or GetHashCode. Dictionaries
 * keyed by Feature therefore match only the same object, which in practice means these static
 * instances. Info is a small immutable pair of an enabled flag and an optional expiration date.
 * Base uses it as the value type for overrides.
 */
using System;
using SelriLia;

namespace MELROZO.SharedCode
{
    static partial class LicenseInfo
    {
        public class Feature
        {
            /// <summary>
            /// Returns one fixed static feature. SafenetHasp uses its Identifier to test whether a
            /// login succeeds for that feature.
            /// </summary>
            public static Feature GetEncryptionFeatureId()
            {
                return Feature.LeicaProduct;
            }


            /// <summary>
            /// Identifier is the number passed to the license manager as the feature id. Create
            /// does not check uniqueness, so a new entry must pick an id that no other entry uses.
            /// </summary>
            public static readonly Feature VerityCore = Create(  "VerityCore"  , 1);
            public static readonly Feature VerityMaintenance = Create("VerityMaintenance", 2);
            public static readonly Feature VerityNotForResale = Create("VerityNotForResale", 4);
            public static readonly Feature Internal = Create("Internal", 5);
            public static readonly Feature TechPreview = Create("TechPreview", 6);
            
            public static readonly Feature VerityProduct       = Create( "VerityProduct"     , 100 );
            public static readonly Feature VerityWebProduct    = Create("VerityWebProduct", 103);
            public static readonly Feature IxlaTorProduct  = Create(  "IxlaTorProduct", 200);
            public static readonly Feature BrimetoProduct      = Create(  "BrimetoProduct"    , 201     );
            public static readonly Feature LeicaProduct        = Create(  "LeicaProduct"      , 202       );
           

            public static readonly Feature VerityForNavisworks = Create(  "NavisworksIntegration", 300);
            public static readonly Feature VerityForRevit      = Create(  "RevitIntegration"     , 301     );
            public static readonly Feature JetstreamAddin      = Create(  "JetstreamAddin"       , 304     );

            public static readonly Feature RomeoCore = Create("RomeoCore", 9);
            public static readonly Feature RomeoMaintenance = Create("RomeoMaintenance", 10);

            public static readonly Feature RomeoProduct = Create("RomeoProduct", 102);

            public int Identifier
            {
                get { return mFeatureId; }
            }

            public string Name
            {
                get { return mName; }
            }

            /// <summary>
            /// Every call returns a new object. Two features created with the same name and id are
            /// still different dictionary keys.
            /// </summary>
            public static Feature Create(string name, int uniqueId )
            {
                return new Feature( name, uniqueId);
            }

            private Feature( string name, int uniqueId )
            {
                mFeatureId = uniqueId;
                mName = name;
            }

            private int mFeatureId;

            private string mName;

            


            /// <summary>
            /// CreateDisabled carries no date. CreateEnabled may carry one, and that is the date
            /// IsADateAssociatedWithAnyOf reports as present.
            /// </summary>
            public static class Info
            {
                internal static I CreateDisabled()
                {
                    return new Concrete( false, null);
                }

                internal static I CreateEnabled(DateTime? iExpirationDate)
                {
                    return new Concrete(true, iExpirationDate);
                }

                private class Concrete : I
                {
                    private DateTime? mExpirationDate;

                    private bool mIsEnabled;

                    public Concrete(bool iIsEnabled, DateTime? iExpirationDate)
                    {
                        mIsEnabled = iIsEnabled;
                        mExpirationDate = iExpirationDate;
                    }

                    public DateTime? GetExpirationDate()
                    {
                        return mExpirationDate;
                    }

                    public bool IsEnabled()
                    {
                        return mIsEnabled;
                    }
                }

               

                public interface I
                {
                    bool IsEnabled();
                    DateTime? GetExpirationDate();
                } 
            }
        }
    }
}
