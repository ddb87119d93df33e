/*
 * Helpers that let the rest of the program work with Navisworks model items through both the .NET
 * API and the COM interop API. They turn COM vertices, matrices and boxes into WPF or ValneZa
 * types, walk the item tree to collect geometry, fragments and GUID-tagged items, and stream a
 * fragment's vertices into a point-set builder. They also read, add, replace and remove properties
 * in a single user-defined category. These property helpers share the category display name field
 * and the internal category name "VerityProperties": values are found by internal property name,
 * and display names may carry a unit suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Media3D;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;
using SelriLia;
using ValneZa;
using NavisWorksServices;
using Color = Autodesk.Navisworks.Api.Color;
using Point = ValneZa.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Units = ValneZa.Units;
using Transform3D = Autodesk.Navisworks.Api.Transform3D;

namespace NavisWorksServices
{
  internal static class NavisworksUtilities
  {
    internal static Point3D ConvertVertexToPoint3D(InwSimpleVertex v1)
    {
      // The three floats are taken in x, y, z order from the vertex's coordinate array.
      List<float> values = ExtractCoordinateValuesFrom(v1);
      return new Point3D(values[0], values[1], values[2]);
    }

    /// <summary>
    /// Reads indices 1 to 3 rather than 0 to 2, because the coord array coming back from COM is
    /// indexed from 1. The list always holds exactly three entries.
    /// </summary>
    static private List<float> ExtractCoordinateValuesFrom(InwSimpleVertex v1)
    {
      List<float> values = new List<float>();
      Array arr = (Array)v1.coord;
      for (int i = 1; i < 4; i++) {
        values.Add((float)arr.GetValue(i));
      }
      return values;
    }

    internal static Color GetColor(System.Drawing.Color iStatusColor)
    {
      // An empty System.Drawing color maps to null. Any other color keeps only its red, green and
      // blue bytes, so alpha is dropped.
      Color result = null;
      if (iStatusColor.IsEmpty) {
        result = null;
      }
      else {
        result = Color.FromByteRGB(iStatusColor.R, iStatusColor.G, iStatusColor.B);
      }
      return result;
    }

    /// <summary>Determines whether the specified item has any geometry node children.</summary>
    /// <param name="item">The item.</param>
    /// <returns>True if it has geometry node children</returns>
    public static bool HasGeometryChildren(ModelItem item)
    {
      bool hasGeometryChildren = false;

      if (item != null) {
        // Only direct children are checked, not deeper descendants. The loop runs to the end even
        // after a match, and the result stays false when there are no children.
        var children = item.Children;
        if (children != null) {
          foreach (ModelItem child in children) {
            if (child.HasGeometry) {
              hasGeometryChildren = true;
            }
          }
        }
      } else {
        throw new ArgumentNullException("item");
      }

      return hasGeometryChildren;
    }

    internal static Point3D Convert(Point3D iPosition, Units iCurrentUnits, Units iNewUnits)
    {
      // Scales the position as a vector from the origin by the ValneZa conversion factor. For
      // example, a factor of 1000 turns (1, 2, 0.5) into (1000, 2000, 500).
      double factor = ValneZa.Units.GetConversionFactor(iCurrentUnits, iNewUnits);
      Vector3D v1 = (Vector3D)(iPosition);
      return (Point3D)(Vector3D.Multiply((factor), v1));
    }

    /// <summary>
    /// Gets the geometry for an item
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="geometry">The geometry.</param>
    public static void GetGeometry(ModelItem item, ref List<ModelItem> geometry)
    {
      // Walks the tree depth-first in pre-order and appends every item that has geometry, whether
      // it is a parent or a leaf. The caller owns the list and receives all results in it.
      if (item != null) {
        bool isGeometry = item.HasGeometry;
        // A leaf is detected by the absence of a first child. That lets the walk return before it
        // starts enumerating.
        bool isLeaf = item.Children.First == null;
        if (isGeometry) {
          geometry.Add(item);
        }
        if (isLeaf) {
          return;
        }
        foreach (ModelItem child in item.Children) {
          GetGeometry(child, ref geometry);
        }
      } else {
        // A null item reports a contract failure and adds nothing to the list.
        CONTRACTS.Fail("Null item.");
        return;
      }
    }

    /// <summary>
    /// A fragment counts as valid only when its path array matches the item's path array in rank,
    /// length and every element. Two matching empty arrays still give false, because only a
    /// matching element inside the loop sets the result to true.
    /// </summary>
    private static bool IsFragmentValid(InwOaPath modelItemPath, InwOaFragment fragment)
    {
      bool fragmentIsValid = false;
      if (modelItemPath == null) {
        throw new ArgumentNullException("modelItemPath");
      }
      if (fragment == null) {
        throw new ArgumentNullException("fragment");
      }

      // First, ensure that the ComApi wants both of these arrays to be of dimension ("rank")
      //  one, a.k.a they are just lists.
      int rankExpectedOfBothArrays = 1;
      Array modelItemPathArray = (Array)modelItemPath.ArrayData;
      int lengthOfModelItemArray = modelItemPathArray.Length;
      if (modelItemPathArray.Rank != rankExpectedOfBothArrays) {
        fragmentIsValid = false;
      } else {
        Array fragmentPathArray = (Array)fragment.path.ArrayData;
        if (fragmentPathArray.Rank != rankExpectedOfBothArrays) {
          fragmentIsValid = false;
        } else {
          // it should now be safe to use the Length Method
          if (lengthOfModelItemArray != fragmentPathArray.Length) {
            fragmentIsValid = false;
          } else {
            // The arrays may have different lower bounds, so each array is offset by its own
            // bound. The pairs are compared by position, not by raw index.
            int lowerBoundOfPath = modelItemPathArray.GetLowerBound(0);
            int lowerBoundOfFragment = fragmentPathArray.GetLowerBound(0);

            // Okay so now we are going to iterate through the array to see if the
            // fragment path matches the path leading to our item
            for (int i = 0; i < lengthOfModelItemArray; i++) {
              int indexOfModelItemPathArray = lowerBoundOfPath + i;
              int indexOfFragmentPathArray = lowerBoundOfFragment + i;
              int mp = (int)modelItemPathArray.GetValue(indexOfModelItemPathArray);
              int fp = (int)fragmentPathArray.GetValue(indexOfFragmentPathArray);

              if (mp != fp) {
                fragmentIsValid = false;
                break;
              } else {
                fragmentIsValid = true;
              }
            }
          }
        }
      }

      return fragmentIsValid;
    }

    internal static ModelItem GetModelItemFrom(IHostElement element)
    {
      ModelItem result = null;
      if (element == null) {
        return result;
      }
      // Tries a model element first and reads its host object. Only when that yields nothing does
      // it treat the element as a scan cloud. Any other element type returns null.
      NavisworksModelElement modelElement = (element as NavisworksModelElement);
      if (modelElement != null) {
        result = modelElement.HostObject;
      }
      if (result == null) {
        NavisworksScanCloud.I scanCloud = (element as NavisworksScanCloud.I);
        if (scanCloud != null) {
          bool success = scanCloud.TryGetHostObject(out result);
          if (success == false) {
            CONTRACTS.Fail("itme not found");
          }
          CONTRACTS.Assert(result != null, "must not be null here");
        }
      }
      return result;
    }

    /// <summary>
    /// Collects the COM fragments of every geometry item under the model item, including the item
    /// itself. When path checking is on, a fragment is kept only if IsFragmentValid finds that its
    /// path equals the path of the geometry item that produced it. When checking is off, every
    /// fragment of each item's path is kept.
    /// </summary>
    public static List<InwOaFragment3> GetGeometryFragments(ModelItem modelItem,
                                                          bool pathCheckingOn)
    {
      List<InwOaFragment3> geometryFragments = new List<InwOaFragment3>();
      if (modelItem == null) {
        // A null item reports a contract failure and leaves the list empty.
        CONTRACTS.Fail("modelItem is null");
      } else {
        List<ModelItem> geometry = new List<ModelItem>();
        GetGeometry(modelItem, ref geometry);
        foreach (ModelItem geometryItem in geometry) {
          InwOaPath itemPath = ComApiBridge.ToInwOaPath(geometryItem);
          foreach (InwOaFragment3 fragment in itemPath.Fragments()) {
            bool validFragment = false;
            if (pathCheckingOn) {
              validFragment = NavisworksUtilities.IsFragmentValid(itemPath, fragment);
            } else {
              validFragment = true;
            }
            if (validFragment) {
              geometryFragments.Add(fragment);
            }
          }
        }
      }
      return geometryFragments;
    }

    /// <summary>
    /// The builder gets the fragment's bounding box and its local-to-world matrix before any
    /// vertices arrive. The callback then fills the builder while GenerateSimplePrimitives runs,
    /// and Create is called only after that.
    /// </summary>
    public static PointSetLoaded LoadPoints(InwOaFragment3 geometryFragment,
                                            BoundingBox fragmentBox,
                                            bool storeNormals)
    {
      PointSetLoaded.Builder builder = new PointSetLoaded.Builder(fragmentBox);
      // figure out how to transform the matrix
      Matrix3D finalTransformation = COMMatrixToMatrix3D(geometryFragment.GetLocalToWorldMatrix());
      builder.SetTransformationMatrix(finalTransformation);

      NavisworksCloudPointCallBack pointHandler = new NavisworksCloudPointCallBack(builder, storeNormals);
      if (geometryFragment != null) {
        // The requested vertex property depends on storeNormals: colors are requested when normals
        // are not stored, and normals when they are.
        if (!storeNormals) {
          geometryFragment.GenerateSimplePrimitives(nwEVertexProperty.eCOLOR, pointHandler);
        } else {
          geometryFragment.GenerateSimplePrimitives(nwEVertexProperty.eNORMAL, pointHandler);
        }
      } else {
        throw new ArgumentNullException("geometryFragment");
      }
      return builder.Create();
    }

    /// <summary>
    /// Reads the 16 values of the COM matrix from indices 1 to 16 and passes them in that order to
    /// the Matrix3D constructor. Its parameters run row by row, M11 to M14, and so on, ending with
    /// OffsetX, OffsetY, OffsetZ and M44.
    /// </summary>
    public static Matrix3D COMMatrixToMatrix3D(InwLTransform3f comTransform)
    {
      Array array = (Array)comTransform.Matrix;
      List<double> values = new List<double>();
      for (int i = 1; i <= 16; i++) {
        values.Add((double)array.GetValue(i));
      }
      return new Matrix3D(values[0],
             values[1],
             values[2],
             values[3],
             values[4],
             values[5],
             values[6],
             values[7],
             values[8],
             values[9],
             values[10],
             values[11],
             values[12],
             values[13],
             values[14],
             values[15]);
    }

    /// <summary>
    /// Places the linear 3x3 part in the upper-left block and the translation in the fourth row.
    /// This matches the WPF row-vector convention, where OffsetX, OffsetY and OffsetZ hold the
    /// translation, and it gives a last column of 0, 0, 0, 1.
    /// </summary>
    public static Matrix3D Transform3DtoMatrix3D(Transform3D iTransform)
    {
      var m = iTransform.Linear;
      var t = iTransform.Translation;
      return new Matrix3D(m.Get(0, 0), m.Get(0, 1), m.Get(0, 2), 0,
                       m.Get(1, 0), m.Get(1, 1), m.Get(1, 2), 0,
                       m.Get(2, 0), m.Get(2, 1), m.Get(2, 2), 0,
                       t.X, t.Y, t.Z, 1);
    }

    public static Model GetModel(ModelItem modelItem)
    {
      // Walks up through parents until an item that owns a model is found. Reaching a null parent
      // ends in the NullReferenceException below.
      if (modelItem == null) {
        throw new NullReferenceException("modelItem");
      }
      if (modelItem.HasModel) {
        return modelItem.Model;
      } else {
        // recurse until we get there
        return GetModel(modelItem.Parent);
      }
    }

    public static Point SimpleVertexToPoint(InwSimpleVertex vertex)
    {
      if (vertex == null) {
        throw new ArgumentNullException("vertex");
      }
      List<float> values = ExtractCoordinateValuesFrom(vertex);
      return new Point(values[0], values[1], values[2]);
    }

    public static BoundingBox GetBoundingBox(
      InwOaFragment3 geometryFragment)
    {
      BoundingBox result = null;
      if (geometryFragment != null) {
        InwLBox3f box = geometryFragment.GetWorldBox();
        // Each side of the fragment's world box is pushed outward by the floating-point tolerance.
        // For example, a maximum x of 10 becomes 10 plus the tolerance and a minimum x of 0
        // becomes 0 minus the tolerance, so vertices lying exactly on a face still fall inside.
        Point max = new ValneZa.Point(
          box.max_pos.data1 + ValneZa.Constants.FloatingPointTolerance,
          box.max_pos.data2 + ValneZa.Constants.FloatingPointTolerance,
          box.max_pos.data3 + ValneZa.Constants.FloatingPointTolerance);
        result = new BoundingBox(
          new ValneZa.Point(
            box.min_pos.data1 - ValneZa.Constants.FloatingPointTolerance,
            box.min_pos.data2 - ValneZa.Constants.FloatingPointTolerance,
            box.min_pos.data3 - ValneZa.Constants.FloatingPointTolerance),
            max);
      } else {
        throw new ArgumentNullException("geometryFragment");
      }
      return result;
    }

    public static Point3D GetLocationFrom(Autodesk.Navisworks.Api.Point3D point)
    {
      return new Point3D(point.X, point.Y, point.Z);
    }

    /// <summary>
    /// Pre-order walk over the item and all its descendants. Every item whose GUID property parses
    /// adds one pair. Items with the same GUID are each added, since the collection is a plain
    /// list.
    /// </summary>
    internal static void GetAllItemsWithGuids(ModelItem currentItem,
      ref IList<KeyValuePair<Guid, ModelItem>> itemsWithGuids)
    {
      Guid? guid = GetGuid(currentItem);
      if (guid != null) {
        itemsWithGuids.Add(new KeyValuePair<Guid, ModelItem>(guid.Value, currentItem));
      }
      foreach (ModelItem child in currentItem.Children) {
        GetAllItemsWithGuids(child, ref itemsWithGuids);
      }
    }

    /// <summary>Gets the property value from model item.</summary>
    /// <param name="iNavisObject">The NAVIS object.</param>
    /// <param name="property">The property.</param>
    /// <returns>PropertyValue.</returns>
    public static Property.Value.IReadOnly GetPropertyValueFrom(ModelItem iNavisObject,
                                                      Property.Key.I property)
    {
      string value = null;
      // Found by its internal name, as removal and replacement find it: a value with units has the
      // unit in its display name.
      DataProperty dataProperty =
        iNavisObject.GetUserFilteredPropertyCategories().FindPropertyByName(
          "VerityProperties",
          property.Id.Name);
      if (dataProperty != null) {
        VariantData propertyValue = dataProperty.Value;
        if (propertyValue.IsDisplayString) {
          value = propertyValue.ToDisplayString();
          if (string.IsNullOrWhiteSpace(value)) {
            value = null;
          }
        } else if (propertyValue.IsAnyDouble) {
          // Doubles and integers use the invariant culture, so a value such as 2.5 is written with
          // a dot whatever the current culture is. Booleans come out as "True" or "False".
          value = propertyValue.ToAnyDouble().ToString(System.Globalization.CultureInfo.InvariantCulture);
        } else if (propertyValue.IsInt32) {
          value = propertyValue.ToInt32().ToString(System.Globalization.CultureInfo.InvariantCulture);
        } else if (propertyValue.IsBoolean) {
          value = propertyValue.ToBoolean().ToString();
        } else {
          value = null;
        }
      } else {
        value = null;
      }
      return Property.Value.CreateFrom(value, null);
    }

    public static Guid? GetGuid(ModelItem item)
    {
      if (!item.IsDisposed) {
        // Reads the GUID property through GetPropertyValueFrom and parses its text. Blank or
        // unparsable text gives null rather than an exception.
        string currentValue = NavisworksUtilities.GetPropertyValueFrom(item, ApplicationController.SingletonInstance.GetProperty(HostElement.GuidPropertyIdentifier.GUID)).ToString();
        if (!string.IsNullOrWhiteSpace(currentValue)) {
          Guid guid;
          bool success = Guid.TryParse(currentValue, out guid);
          if (success) {
            return guid;
          } else {
            return null;
          }
        } else {
          return null;
        }
      } else {
        // A disposed item reports a contract failure and yields no GUID.
        CONTRACTS.Fail("model item was disposed!");
        return null;
      }
    }

    /// <summary>
    /// GetPropertyCategoryWithout matches this display name against each category's user name, and
    /// the add and remove methods write it back as the category's display name. Changing it changes
    /// which existing category is found.
    /// </summary>
    public static string VerityCategoryDisplayName = "Verity";

    /// <summary>
    /// Gets the source file of the XREF that the item resides in
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    public static string GetSourceFile(ModelItem item)
    {
      // Looks up the path attribute of the external-reference category by internal names. The
      // result is null when the item has no such property.
      string result = null;
      var prop = NavisworksUtilities.GetPropertyFromModelItem(item,
                                               "LcOaXRefAttribute",
                                               "LcOaXRefAttributePath");
      if (prop != null) {
        result = prop.Value.ToDisplayString();
      }
      return result;
    }

    /// <summary>
    /// Creates a fresh COM property through the object factory and copies one typed value into it.
    /// The type checks run in a fixed order: double, boolean, 32-bit integer, date-time, then
    /// display string.
    /// </summary>
    public static InwOaProperty CreateProperty(string displayName,
                                               string internalName,
                                               VariantData value)
    {
      InwOpState10 state = ComApiBridge.State;
      InwOaProperty property = state.ObjectFactory(nwEObjectType.eObjectType_nwOaProperty,
                                                    null,
                                                    null);
      property.name = internalName;
      property.UserName = displayName;
      if (value.IsAnyDouble) {
        property.value = value.ToAnyDouble();
      } else if (value.IsBoolean) {
        property.value = value.ToBoolean();
      } else if (value.IsInt32) {
        property.value = value.ToInt32();
      } else if (value.IsDateTime) {
        property.value = value.ToDateTime();
      } else if (value.IsDisplayString) {
        property.value = value.ToDisplayString();
      } else {
        // Any other variant type throws, so callers must pass data of one of the five handled
        // kinds.
        throw new ArgumentException("Unknown variant data type");
      }
      return property;
    }

    /// <summary>
    /// Gets the properties of a given 'Verity' group without the
    /// property that is asked to be removed 
    /// </summary>
    /// <param name="state">The state.</param>
    /// <param name="propertyCategoryCollection">The property category collection.</param>
    /// <param name="internalPropertyName">Name of the property to remove.</param>
    /// <returns></returns>
    private static KeyValuePair<int, InwOaPropertyVec>? GetPropertyCategoryWithout(
      InwOpState10 state,
      InwGUIPropertyNode2 propertyCategoryCollection,
      string internalPropertyName)
    {
      KeyValuePair<int, InwOaPropertyVec>? result = null;
      int propertyCategoryIndex = 0;
      InwOaPropertyVec newPropertyVec = state.ObjectFactory(nwEObjectType.eObjectType_nwOaPropertyVec,
                                                            null,
                                                            null);
      foreach (InwGUIAttribute2 guiAttribute in propertyCategoryCollection.GUIAttributes()) {
        // Built-in categories are skipped without advancing the counter, so the index matches the
        // numbering used by SetUserDefined and RemoveUserDefined.
        if (guiAttribute.UserDefined) {
          propertyCategoryIndex++;
          if (guiAttribute.ClassUserName == VerityCategoryDisplayName) {
            foreach (InwOaProperty property in guiAttribute.Properties()) {
              if (property.name != internalPropertyName) {
                newPropertyVec.Properties().Add(property.Copy());
              }
            }
            result = new KeyValuePair<int, InwOaPropertyVec>(propertyCategoryIndex,
                                                  newPropertyVec);
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Removes the property by rewriting the whole category without it. If the category would be
    /// left empty it is removed instead. Nothing changes when the node cannot be obtained or no
    /// matching category exists.
    /// </summary>
    public static void RemoveProperty(ModelItem item, Property.Key.I property)
    {
      // We are going to be pretty specific and look for category of
      // Verity...
      const string categoryName = "VerityProperties";
      InwOpState10 state = ComApiBridge.State;
      InwOaPath path = ComApiBridge.ToInwOaPath(item);
      InwGUIPropertyNode2 propertyCategoryCollection =
        state.GetGUIPropertyNode(path, true) as InwGUIPropertyNode2;
      if (propertyCategoryCollection != null) {
        KeyValuePair<int, InwOaPropertyVec>? result =
          GetPropertyCategoryWithout(state,
                                     propertyCategoryCollection,
                                     property.Id.Name);
        if (result != null) {
          // When the removed property was the last one, the category itself is deleted rather than
          // stored empty.
          if (result.Value.Value.Properties().Count == 0) {
            propertyCategoryCollection.RemoveUserDefined(result.Value.Key);
          } else {
            propertyCategoryCollection.SetUserDefined(
              result.Value.Key,
              NavisworksUtilities.VerityCategoryDisplayName,
              categoryName,
              result.Value.Value);
          }
        }
      }
    }

    /// <summary>
    /// Adds or replaces a property. The category is first rebuilt without any property of the same
    /// internal name and then gets the new one, so repeated calls never leave duplicates. The whole
    /// vector is written back at the category's index.
    /// </summary>
    public static void AddSelteVoPropertyToModelItem(ModelItem item,
                                                       InwOaProperty desiredProperty)
    {
      // We are going to be pretty specific and look for category of
      // Verity...
      const string categoryName = "VerityProperties";
      InwOpState10 state = ComApiBridge.State;
      InwOaPath path = ComApiBridge.ToInwOaPath(item);
      InwGUIPropertyNode2 propertyCategoryCollection =
        state.GetGUIPropertyNode(path, true) as InwGUIPropertyNode2;
      if (propertyCategoryCollection != null) {
        KeyValuePair<int, InwOaPropertyVec>? result =
          GetPropertyCategoryWithout(state,
                                     propertyCategoryCollection,
                                     desiredProperty.name);

        if (result == null) {
          InwOaPropertyVec newPropertyVec = state.ObjectFactory(
          nwEObjectType.eObjectType_nwOaPropertyVec,
          null,
          null);
          // With no existing category, key 0 is used. Existing categories are numbered from 1, so
          // this index does not point at any of them.
          result = new KeyValuePair<int, InwOaPropertyVec>(0, newPropertyVec);
        }

        result.Value.Value.Properties().Add(desiredProperty);
        propertyCategoryCollection.SetUserDefined(
          result.Value.Key,
          NavisworksUtilities.VerityCategoryDisplayName,
          categoryName,
          result.Value.Value);
      }
    }

    public static DataProperty GetPropertyFromModelItem(ModelItem item,
                                       string categoryName,
                                       string propertyName)
    {
      // Searches all property categories by internal category and property names, and returns null
      // when nothing matches.
      return item.PropertyCategories.FindPropertyByName(categoryName, propertyName);
    }

    public static void DisplayDataProperties(ModelItem item)
    {
      // Builds a text listing with one block per category. Each block has a header line, a dashed
      // rule and one "name: value" line per property.
      StringBuilder b = new StringBuilder();
      foreach (PropertyCategory category in item.PropertyCategories) {
        b.Append("Category: ");
        b.Append(category.Name);
        b.AppendLine();
        b.AppendLine("--------------------------------------------------");
        b.AppendLine("Properties:");
        foreach (DataProperty property in category.Properties) {
          string key = property.Name;
          VariantData value = property.Value;
          b.Append(key);
          b.Append(": ");
          b.Append(value.ToString());
          b.AppendLine();
        }
        b.AppendLine();
      }
    }

    /// <summary>
    /// Maps each listed Navisworks unit to the ValneZa unit of the same kind. For any unit not
    /// listed, result stays null and reading Value throws InvalidOperationException.
    /// </summary>
    public static Units Convert(Autodesk.Navisworks.Api.Units iNavisWorksUnits)
    {
      Units? result = null;
      switch (iNavisWorksUnits) {
        case Autodesk.Navisworks.Api.Units.Meters:
          result = Units.Meters();
          break;
        case Autodesk.Navisworks.Api.Units.Centimeters:
          result = Units.Centimeters();
          break;
        case Autodesk.Navisworks.Api.Units.Millimeters:
          result = Units.Millimeters();
          break;
        case Autodesk.Navisworks.Api.Units.Feet:
          result = Units.Feet();
          break;
        case Autodesk.Navisworks.Api.Units.Inches:
          result = Units.Inches();
          break;
        case Autodesk.Navisworks.Api.Units.Yards:
          result = Units.Yards();
          break;
        case Autodesk.Navisworks.Api.Units.Kilometers:
          result = Units.Kilometers();
          break;
        case Autodesk.Navisworks.Api.Units.Miles:
          result = Units.Miles();
          break;
        case Autodesk.Navisworks.Api.Units.Micrometers:
          result = Units.MicroMeters();
          break;
        case Autodesk.Navisworks.Api.Units.Mils:
          result = Units.Mils();
          break;
        case Autodesk.Navisworks.Api.Units.Microinches:
          result = Units.Microinches();
          break;
        default:
          break;
      }
      return result.Value;
    }

    public static void SetPropertyOnItem(ModelItem navisObject,
                                Property.Key.I property,
                                Property.Value.IReadOnly value)
    {
      // The new property is built from the key and value, then added or replaced in the item's
      // category under the key's internal name.
      InwOaProperty newProperty = CreateNavisworksProperty(property, value);
      AddSelteVoPropertyToModelItem(navisObject, newProperty);
    }

    /// <summary>
    /// Converts a value to variant data and a display name. Lengths and areas are expressed in the
    /// application's display units, and angles in degrees, with the unit appended to the display
    /// name. For example, if the display abbreviation is "m", "Width" becomes "Width (m)". The
    /// internal name stays the key's Id name, so later lookups still match.
    /// </summary>
    private static InwOaProperty CreateNavisworksProperty(Property.Key.I property,
                                                          Property.Value.IReadOnly value)
    {
      VariantData variantData = null;
      string propertyName = property.DisplayName;
      if (value != null) {
        if (value.IsA<Length>()) {
          Length? length = value.AsALength();
          if (length != null) {
            propertyName = propertyName + " (" + MELROZODocument.AppDisplayUnits.Abbreviation + ")";
            variantData = VariantData.FromDouble(length.Value.GetValueIn(MELROZODocument.AppDisplayUnits));
          } else {
            CONTRACTS.Fail("is not a length prop");
          }
        } else if (value.IsA<Area>()) {
          Area? area = value.AsAnArea();
          if (area != null) {
            propertyName = propertyName + " (" + MELROZODocument.AppDisplayUnits.Abbreviation + Area.SUPERSCRIPT2 + ")";
            variantData = VariantData.FromDouble(area.Value.GetValueIn(MELROZODocument.AppDisplayUnits));
          } else {
            CONTRACTS.Fail("is not an area");
          }
        } else if (value.IsA<double>()) {
          // A double that cannot be read leaves the variant unset without a contract failure, so
          // it falls through to the string fallback below.
          double? number = value.AsADouble();
          if (number != null) {
            variantData = VariantData.FromDouble(number.Value);
          }
        } else if (value.IsA<int>()) {
          int? inumber = value.AsAnInteger();
          if (inumber != null) {
            variantData = VariantData.FromInt32(inumber.Value);
          } else {
            CONTRACTS.Fail("is not an area");
          }
        } else if (value.IsA<bool>()) {
          bool? bvalue = value.AsABoolean();
          if (bvalue != null) {
            variantData = VariantData.FromBoolean(bvalue.Value);
          } else {
            CONTRACTS.Fail("is not an area");
          }
        } else if (value.IsA<Angle>()) {
          Angle? angle = value.AsAnAngle();
          if (angle != null) {
            propertyName += " (deg)";
            variantData = VariantData.FromDouble(angle.Value.GetValueIn(Angle.Unit.DEGREES));
          } else {
            CONTRACTS.Fail("is not an area");
          }
        }
      }
      // Any value not converted above is stored as its text form. A null value is stored as an
      // empty string, so a property is always created.
      if (variantData == null) {
        string currentValue = string.Empty;
        if (value != null) {
          currentValue = value.ToString();
        }
        variantData = new VariantData(currentValue);
      }
      return NavisworksUtilities.CreateProperty(
        propertyName, property.Id.Name, variantData);
    }
  }
}
