/*
 * Binds a single feature id to a LicensingFlagManager and answers questions about that feature.
 * IsActive runs a staged check: key found, key okay, feature present, feature not expired, and
 * then the subclass hook. It stops at the first stage that fails and leaves the matching error in
 * its out parameter. The other members forward to the manager with the stored id, or with the id
 * given to them. CreateOther returns the generic subclass, whose hooks accept everything.
 */
using System;
using SelriLia;
namespace MELROZO.SharedCode
{
    static partial class LicenseInfo
    {
        public static class FeatureChecker
        {
            public static I CreateOther(int featureId, LicensingFlagManager hasp)
            {
                return new GenericConcrete(featureId, hasp);
            }

            abstract public class Base : I
            {
                /// <summary>
                /// IsActive does not call this hook. The generic subclass implements it by
                /// returning true.
                /// </summary>
                protected abstract bool vIsKeyOkay(int mFeatureId, LicensingFlagManager mHasp);
                private int mFeatureId;

                private LicensingFlagManager mHasp;
                public Base(int featureId, LicensingFlagManager hasp)
                {
                    this.mHasp = hasp;
                    this.mFeatureId = featureId;
                }




                /// <summary>
                /// isPerpetual is set to false before delegating. vGetExpirationDate can be
                /// overridden, but the base version ignores its parameters and reads the stored
                /// manager and id.
                /// </summary>
                public DateTime? GetExpirationDate(out bool isPerpetual)
                {
                    isPerpetual = false;
                    return vGetExpirationDate(this.mFeatureId, this.mHasp, out isPerpetual);
                }

                protected virtual DateTime? vGetExpirationDate(int featureId, LicensingFlagManager hasp, out bool isPerpetual)
                {
                    return this.mHasp.GetExpirationDate(featureId, out isPerpetual);
                }


                /// <summary>
                /// Each stage runs only if every earlier stage passed, so the error reflects the
                /// first failure. Example: the key is found and okay and the feature is present,
                /// but it has expired, so the result is false with a FeatureExpired error. On true
                /// the error is null.
                /// </summary>
                public bool IsActive(out LicenseChecker.Error.I oError)
                {
                    var debugString1 = "LicenseInfoFeatureChecker.cs " + this.mFeatureId.ToString("") + " IsActive(out error) : ";
                    oError = null;



                    // IsAKeyFound may set its own error. If it returns false without one,
                    // KeyNotFound is supplied so that a false result always carries an error.
                    bool hasKey = mHasp.IsAKeyFound(mFeatureId, out oError);
                    DebugLogger.WriteTo(debugString1 + "IsActive IsAKeyFound " + hasKey.ToString());

                    if (hasKey)
                    {
                        // The error is passed by ref, so a failing key check can replace whatever
                        // IsAKeyFound left there.
                        hasKey = mHasp.IsKeyOkay(ref oError);
                    }
                    else
                    {
                        if (oError == null)
                        {
                            oError = LicenseInfo.Response.Error.Create(LicenseInfo.Response.Error.ErrorID.KeyNotFound);
                        }
                    }
                    DebugLogger.WriteTo(debugString1 + "IsActive IsKeyOkay " + hasKey.ToString());



                    if (hasKey)
                    {
                        hasKey = this.mHasp.IsFeaturePresent(this.mFeatureId);
                        if (hasKey == false)
                        {
                            oError = LicenseInfo.Response.Error.Create(LicenseInfo.Response.Error.ErrorID.FeatureNotFound);
                        }
                    }

                    DebugLogger.WriteTo(debugString1 + "IsActive IsFeaturePresent " + hasKey.ToString());

                    if (hasKey)
                    {
                        hasKey = !this.mHasp.IsFeatureExpired(this.mFeatureId);
                        if (hasKey == false)
                        {
                            oError = LicenseInfo.Response.Error.Create(LicenseInfo.Response.Error.ErrorID.FeatureExpired);
                        }
                    }

                    DebugLogger.WriteTo(debugString1 + "IsActive IsFeatureExpired " + hasKey.ToString());


                    if (hasKey)
                    {
                        // The final hook. On success any leftover error is cleared, which is what
                        // the asserts below rely on.
                        hasKey = this.vIsActive(this.mFeatureId, this.mHasp, ref oError);
                        if (hasKey)
                        {
                            oError = null;
                        }
                        else
                        {
                            CONTRACTS.Fail("must not be here");                            
                        }
                    }

                    DebugLogger.WriteTo(debugString1 + mFeatureId.ToString() + " Is Active = " + hasKey.ToString());

                    //assert checks
                    if (hasKey == false)
                    {
                        CONTRACTS.Assert(oError != null, "must have an error");
                    }
                    else
                    {
                        CONTRACTS.Assert(oError == null, "must not define and error");
                    }

                    if (oError == null)
                    {
                        DebugLogger.WriteTo(debugString1 + "oError is null");
                    }
                    else
                    {
                        DebugLogger.WriteTo(debugString1 + "Error : " + oError.GetDisplayString());
                    }


                    return hasKey;
                }

                /// <summary>
                /// Default hook accepts every feature. Subclasses override it to add their own
                /// final stage.
                /// </summary>
                protected virtual bool vIsActive(int featureId, LicensingFlagManager hasp, ref LicenseChecker.Error.I oError)
                {
                    return true;
                }

                public bool IsRemoteDesktopActive()
                {
                    return mHasp.IsRemoveDesktopActive(mFeatureId);
                }

                /// <summary>
                /// Returns null after a contract failure when no manager was supplied.
                /// </summary>
                public string GetKeyId()
                {
                    string keyId = null;
                    if (mHasp != null)
                    {
                        keyId = mHasp.GetKeyId( mFeatureId);
                    }
                    else
                    {
                        CONTRACTS.Fail("mHasp is null.");
                    }
                    return keyId;
                }

                /// <summary>
                /// Uses the featureId argument rather than the stored id. Without a manager it
                /// returns false with null bytes.
                /// </summary>
                public bool TryGetWebCredentials(int featureId, out byte[] ioCredentials)
                {
                    var result = false;
                    ioCredentials = null;
                    if (mHasp != null)
                    {
                        result = mHasp.TryGetWebCredentials(featureId, out ioCredentials);
                    }
                    return result;
                }
            }

            private class GenericConcrete : Base
            {
                public GenericConcrete(int featureId, LicensingFlagManager hasp)
                    :
                    base(featureId, hasp)
                {
                }

                protected override bool vIsKeyOkay(int mFeatureId, LicensingFlagManager mHasp)
                {
                    return true;
                }
            }
            //------------------ I ---------------
            public interface I
            {
                DateTime? GetExpirationDate(out bool isPerpetual);
                bool IsActive(out LicenseChecker.Error.I oError);
                string GetKeyId();
                bool TryGetWebCredentials(int featureId, out byte[] ioCredentials);
            }

        }

    }
}
