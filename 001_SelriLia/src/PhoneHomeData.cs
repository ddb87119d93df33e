/*
 * Stores a keyed set of values, where each value is tagged as either a string or a nested set of
 * the same kind, and compares two such sets deeply. Values go in through AddDataIdValuePair, which
 * wraps each one in a private Info record carrying the key and the type tag. Lookups go through
 * GetInfoCorrespondingTo. Each failure is reported through CONTRACTS.Fail and gives a null or None
 * result. Entries are only ever added, never replaced or removed.
 */
namespace SelriLia
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class PhoneHomeData
	{
		public static I Create()
		{
			return new Concrete();
		}

		private class Concrete : I
		{
			public string GetStringData(DataId iDataId)
			{
				Info info = GetInfoCorrespondingTo(iDataId);
				if (info != null)
				{
					// The type tag is not checked here. Asking for the string of a dictionary
					// entry returns its unset StringValue, which is null.
					return info.StringValue;
				}
				else
				{
					// Reached only when the key is missing. The repeated lookup fails again and
					// yields None, so the message reads "this data is a None".
					DataType type = GetDataTypeIDFor(iDataId);
					CONTRACTS.Fail("this data is a " + type.ToString());
					return null;
				}
			}
			public IRO GetDictionaryData(DataId iDataId)
			{
				Info info = GetInfoCorrespondingTo(iDataId);
				if (info != null)
				{
					return info.PhoneHomeData;
				}
				else
				{
					DataType type = GetDataTypeIDFor(iDataId);
					CONTRACTS.Fail("this data is a " + type.ToString());
					return null;
				}
			}

			private Info GetInfoCorrespondingTo(DataId iDataId)
			{
				if (mData != null)
				{
					if (mData.ContainsKey(iDataId))
					{
						return mData[iDataId];
					}
					else
					{
						CONTRACTS.Fail("Key not found");
						return null;
					}
				}
				else
				{
					CONTRACTS.Fail("No data is found");
					return null;
				}
			}

			public void AddDataIdValuePair(DataId iDataId, string value)
			{
				Info info = Info.Create(iDataId, value);
				AddInfoToDictionary(iDataId, info);
			}

			public void AddDataIdValuePair(DataId iDataId, I val)
			{
				Info info = Info.Create(iDataId, val);
				AddInfoToDictionary(iDataId, info);
			}

			private void AddInfoToDictionary(DataId iDataId, Info info)
			{
				if (mData == null)
				{
					mData = new Dictionary<DataId, Info>();
				}

				// A duplicate key is reported and the first value is kept. The assertion checks
				// that the Info was built for the same key.
				if (!mData.ContainsKey(iDataId))
				{
					CONTRACTS.Assert(iDataId == info.DataIdentifier, "must be same");
					mData.Add(iDataId, info);
				}
				else
				{
					CONTRACTS.Fail("This data already exists. Why are we replacing it?");
				}
			}

			public IList<DataId> GetKeys()
			{
				// Returns a copy, so callers can't change the stored keys through it.
				return new List<DataId>(mData.Keys);
			}

			public bool Equals(IRO iRhs)
			{
				bool retVal = true;
				IList<DataId> list = GetKeys();
				IList<DataId> rhsList = iRhs.GetKeys();
				// Equal counts, plus every key of this set being found in the other, mean both
				// sets hold the same keys. The loop stops at the first key that is missing,
				// differs in type or differs in value. Strings compare by content, and nested sets
				// compare by calling this same Equals on them.
				if (list.Count == rhsList.Count)
				{
					foreach (DataId dataId in list)
					{
						bool isEqual = false;
						if (iRhs.HasKey(dataId))
						{
							DataType dataType = GetDataTypeIDFor(dataId);
							DataType rhsDataType = iRhs.GetDataTypeIDFor(dataId);
							if (dataType == rhsDataType)
							{
								switch (dataType)
								{
									case DataType.StringType:
										{
											String data = GetStringData(dataId);
											String rhsData = iRhs.GetStringData(dataId);
											isEqual = data == rhsData;
											break;
										}
									case DataType.None:
										{
											isEqual = true;
											break;
										}
									case DataType.DictionaryType:
										{
											isEqual = GetDictionaryData(dataId).Equals(iRhs.GetDictionaryData(dataId));
											break;
										}
									default:
										CONTRACTS.Fail("unexpected value");
										break;
								}
							}
							else
							{
								isEqual = false;
								retVal = false;
								// done...
								break;
							}
						}
						else
						{
							isEqual = false;
							retVal = false;
							// done..
							break;
						}
						if (!isEqual)
						{
							retVal = false;
							break;
						}
					}
				}
				else
				{
					retVal = false;
				}
				return retVal;
			}

			public DataType GetDataTypeIDFor(DataId key)
			{
				Info info = GetInfoCorrespondingTo(key);
				if (info != null)
				{
					return info.DataTypeIdentifier;
				}
				else return DataType.None;
			}

			public bool HasKey(DataId iKey)
			{
				return mData.ContainsKey(iKey);
			}

			/// <summary>
			/// Created along with the object, so mData is non-null from construction, and GetKeys
			/// and HasKey use it without a null check.
			/// </summary>
			private Dictionary<DataId, Info> mData = new Dictionary<DataId, Info>();
			public Concrete()
			{
			}

			private class Info
			{
				/// <summary>
				/// Each factory sets the type tag to match the value it stores, so an entry's tag
				/// and its filled property always agree. A null string still counts as StringType.
				/// </summary>
				public static Info Create(DataId iId, I iValue)
				{
					Info info = new Info(iId, DataType.DictionaryType);
					info.PhoneHomeData = iValue;
					return info;
				}

				public static Info Create(DataId iId, string iValue)
				{
					Info info = new Info(iId, DataType.StringType);
					info.StringValue = iValue;
					return info;
				}

				private Info(DataId iID, DataType iType)
				{
					DataIdentifier = iID;
					DataTypeIdentifier = iType;
				}
				public DataId DataIdentifier { get; private set; }
				public DataType DataTypeIdentifier { get; private set; }
				public String StringValue { get; private set; }
				public I PhoneHomeData { get; private set; }
			}
		}

		public enum DataType
		{
			StringType,
			None,
			DictionaryType,
		}
		/// <summary>
		/// The values are explicit and not contiguous (8, 9 and 16 to 19 are unused), so each
		/// member keeps its number if members are reordered.
		/// </summary>
		public enum DataId
		{
			ExpirationDate = 0,
			EntitlementId = 1,
			IssueDate = 2,
			FeatureName = 3,
			FeatureStartDate = 4,
			LicenseType = 5,
			TotalAvailableLicense = 6,
			TotalLicenseInUse = 7,
			VerityFeature = 10,
			VerityMaintenanceFeature = 11,
			InternalDemoFeature = 12,
			ExternalDemoFeature = 13,
			EvaluationFeature = 14,
			TrainingFeature = 15,
			ListOfKnownFeatures = 20,
			RngSeed = 21,
			CheckCode = 22,
			CheckCodeMustEqual = 23,
			EncodingKey = 24,
			EncodingKeyMustEqual = 25,
		}

		public interface IRO
		{
			String GetStringData(DataId iDataId);
			IRO GetDictionaryData(DataId iDataId);
			IList<DataId> GetKeys();
			bool Equals(IRO iRhs);
			DataType GetDataTypeIDFor(DataId key);
			bool HasKey(DataId thisKey);
		}

		public interface I : IRO
		{
			void AddDataIdValuePair(DataId iDataId, string val);
			void AddDataIdValuePair(DataId iDataId, I val);
		}
	}
}
