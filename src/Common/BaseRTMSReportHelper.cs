/*
 * Builds VBScript assignment lines that load test data into the tags of a Word template.
 * GetScriptAuto uses reflection to walk an object's public properties. It writes one ".Tag =
 * value" line per scalar, recurses into nested classes, and numbers list elements, closing each
 * list with a NumRows count. GetFormattedTagValue turns one value into a script literal: a plain
 * number, 1/0 for a bool, a quoted string, or a FormatNumber(value,decimals) call. The Add helpers
 * and the unit helpers append such lines to a StringBuilder owned by the caller, and all of them
 * format through the shared en-US culture.
 */
using RtmsApp.Driver;
using RtmsApp.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RtmsApp.Common
{
   public class BaseRTMSReportHelper
   {
      #region Members
      /// <summary>
      /// Pinned culture for every number conversion, so 1.5 is written as "1.5" and never as "1,5"
      /// on a machine whose culture uses a comma decimal separator.
      /// </summary>
      protected readonly CultureInfo _ci = CultureInfo.CreateSpecificCulture("en-US");
      #endregion

      #region Helper functions for adding test data to VBScript for a word template

      /// <summary>
      /// T is the compile-time type, so it picks the branch. For a class, properties marked
      /// JsonIgnore are skipped. Example: Prefix "T", Suffix "" and a float property Volts of 1.5
      /// give ".TVolts = 1.5".
      /// </summary>
      protected string GetScriptAuto<T>(string Prefix, string Suffix, T Data)
      {
         StringBuilder sb = new StringBuilder();

         // String is not primitive, so it is let in by name to reach the string case below.
         if (typeof(T).IsPrimitive || typeof(T) == typeof(string))
         {
            //Primitive doesn't get full treatment
            Type t = typeof(T);

            // Primitives other than int, float, double and bool, such as long or char, match no
            // case and add no line.
            if (t == typeof(int))
            {
               sb.AppendLine(String.Format(".{0}{1} = {2}", Prefix, Suffix, Convert.ToInt32(Data).ToString(_ci)));
            }
            else if (t == typeof(float))
            {
               sb.AppendLine(String.Format(".{0}{1} = {2}", Prefix, Suffix, Convert.ToSingle(Data).ToString(_ci)));
            }
            else if (t == typeof(double))
            {
               sb.AppendLine(String.Format(".{0}{1} = {2}", Prefix, Suffix, Convert.ToDouble(Data).ToString(_ci)));
            }
            else if (t == typeof(bool))
            {
               // VBScript receives booleans as 1 or 0, not True/False.
               sb.AppendLine(String.Format(".{0}{1} = {2}", Prefix, Suffix, Convert.ToBoolean(Data) ? "1" : "0"));
            }
            else if (t == typeof(string))
            {
               sb.AppendLine(String.Format(".{0}{1} = \"{2}\"", Prefix, Suffix, EscapeScriptString(Data)));
            }
         }
         else
         {
            // Loop through all of the properties of the generic type
            foreach (var x in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(prop => !Attribute.IsDefined(prop, typeof(Newtonsoft.Json.JsonIgnoreAttribute))))
            {
               // Enum properties are written as their int value.
               if (x.PropertyType.IsEnum || x.PropertyType == typeof(int))
               {
                  sb.AppendLine("." + Prefix + x.Name + Suffix + " = " + ((int)x.GetValue(Data)).ToString(_ci));
               }
               else if (x.PropertyType == typeof(float))
               {
                  sb.AppendLine("." + Prefix + x.Name + Suffix + " = " + ((float)x.GetValue(Data)).ToString(_ci));
               }
               else if(x.PropertyType == typeof(double))
               {
                  sb.AppendLine("." + Prefix + x.Name + Suffix + " = " + ((double)x.GetValue(Data)).ToString(_ci));
               }
               else if (x.PropertyType == typeof(bool))
               {
                  sb.AppendLine(String.Format(".{0}{1}{2} = {3}", Prefix, x.Name, Suffix, (bool)x.GetValue(Data) ? "1" : "0"));
               }
               else if (x.PropertyType == typeof(string))
               {
                  sb.AppendLine(String.Format(".{0}{1}{2} = \"{3}\"", Prefix, x.Name, Suffix, EscapeScriptString(x.GetValue(Data))));
               }
               else if (x.PropertyType == typeof(Guid))
               {
                  //Skip guid properties
               }
               else if (x.PropertyType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(x.PropertyType)) //This has to come before IsClass
               {
                  // A null list is written as an empty one.
                  IEnumerable list = x.GetValue(Data) as IEnumerable ?? new object[0];
                  // Elements are numbered from 1. Example: Prefix "T", Suffix "", property Results
                  // holding ints 5 and 7 gives ".TResults___1 = 5", ".TResults___2 = 7", then
                  // ".TResults__NumRows = 2". The count line is written even when the list is
                  // empty.
                  int iRow = 0;
                  // Each element is passed as dynamic, so the recursive call binds T to its
                  // runtime type instead of object. This lets a list of ints or strings take the
                  // primitive branch.
                  foreach (dynamic item in list)
                  {
                     iRow = iRow + 1;
                     sb.Append(GetScriptAuto(Prefix + x.Name + Suffix + "__", string.Format("_{0}", iRow), item));
                  }
                  sb.AppendLine("." + Prefix + x.Name + Suffix + "__" + "NumRows" + " = " + iRow.ToString(_ci));
               }
               else if (x.PropertyType.IsClass)
               {
                  // The nested object's lines take Prefix+Suffix+"__"+name as their prefix with an
                  // empty suffix. So Prefix "T", property Limits and member Max give
                  // ".T__LimitsMax = ...". The suffix sits before the name here, unlike in the
                  // list branch.
                  sb.Append(GetScriptAuto(Prefix + Suffix + "__" + x.Name, "", (dynamic)x.GetValue(Data)));
               }
               else
               {
                  // Other value types, such as DateTime or structs, are only logged and produce no
                  // script line.
                  Console.WriteLine(String.Format("GetScript(): No case for {0}", x.PropertyType));
               }
            }
         }

         return sb.ToString();
      }
      /// <summary>
      /// Doubles each quote so the text fits inside a VBScript string literal, and turns null into
      /// empty text. Example: say "hi" becomes say ""hi"".
      /// </summary>
      private static string EscapeScriptString(object value)
      {
         //Escape any internal quote for a VBScript string literal
         return value == null ? "" : value.ToString().Replace("\"", "\"\"");
      }
      /// <summary>
      /// Returns only the right-hand side of an assignment. Fmt is applied to floats alone; an int,
      /// double or bool ignores it.
      /// </summary>
      protected string GetFormattedTagValue<T>(T Data, string Fmt = null)
      {
         string ret;
         Type t = typeof(T);

         if (t.IsPrimitive)
         {
            if (t == typeof(int))
            {
               ret = Convert.ToInt32(Data).ToString(_ci);
            }
            else if (t == typeof(float))
            {
               if (string.IsNullOrWhiteSpace(Fmt))
               {
                  ret = Convert.ToSingle(Data).ToString(_ci);
               }
               else
               {
                  // Example: 12.3456f with "0.##" gives "12.35", and 2f gives "2".
                  ret = Convert.ToSingle(Data).ToString(Fmt, _ci);
               }
            }
            else if (t == typeof(double))
            {
               // Doubles always use the culture's default formatting, even when Fmt is given.
               ret = Convert.ToDouble(Data).ToString(_ci);
            }
            else if (t == typeof(bool))
            {
               ret = Convert.ToBoolean(Data) ? "1" : "0";
            }
            else
            {
               Console.WriteLine(String.Format("GetFormattedTagValue(): No case for {0}", t));
               ret = "";
            }
         }
         else if (t.IsEnum)
         {
            ret = Convert.ToInt32(Data).ToString(_ci);
         }
         else if (t == typeof(string))
         {
            //Smart quote strings and escape any internal quote
            var escaped = Data.ToString().Replace("\"", "\"\"");
            ret = "\"" + escaped + "\"";
         }
         else
         {
            // Classes, Guids and other non-primitive, non-enum types yield empty text.
            ret = "";
         }
         return ret;
      }
      /// <summary>
      /// Passing an int as the second argument selects this overload instead of the Fmt one. The
      /// rounding is left to VBScript through a FormatNumber call. Example: 1.5f with 3 gives
      /// "FormatNumber(1.5,3)". Only float and double are handled; every other type yields empty
      /// text.
      /// </summary>
      protected string GetFormattedTagValue<T>(T Data, int NumDecimals)
      {
         string ret;
         Type t = typeof(T);

         if (t.IsPrimitive)
         {
            if (t == typeof(float))
            {
               ret = string.Format("FormatNumber({0},{1})", Convert.ToSingle(Data).ToString(_ci), NumDecimals);
            }
            else if (t == typeof(double))
            {
               ret = string.Format("FormatNumber({0},{1})", Convert.ToDouble(Data).ToString(_ci), NumDecimals);
            }
            else
            {
               Console.WriteLine(String.Format("GetFormattedTagValue(): No case for {0}", t));
               ret = "";
            }
         }
         else
         {
            ret = "";
         }
         return ret;
      }
      /// <summary>
      /// Rows are numbered from 1 and the count line is always written. Example: TagBase "Vals"
      /// with [2, 4] gives ".Vals_1 = 2", ".Vals_2 = 4", ".Vals_NumRows = 2". An empty source
      /// writes only ".Vals_NumRows = 0".
      /// </summary>
      protected void AddIEnumTags<T>(IEnumerable<T> Src, string TagBase, StringBuilder Script)
      {
         int iIndex = 0;

         foreach (var Row in Src)
         {
            iIndex++;

            Script.AppendLine(String.Format(".{0}_{1} = {2}", TagBase, iIndex, GetFormattedTagValue(Row)));
         }
         Script.AppendLine("." + TagBase + "_NumRows = " + GetFormattedTagValue(iIndex));
      }
      protected void AddVectorArrayTags(VectorArray VC, string TagBase, StringBuilder Script, bool bConvertAmpsToPrimary, float CTRatio)
      {
         for (int i = 0; i < VC.Vectors.Count; i++)
         {
            // When primary conversion is on, the amps are multiplied by CTRatio and written with 2
            // decimals instead of 3.
            float AmpVal = bConvertAmpsToPrimary ? VC.Vectors[i].Amp * CTRatio : VC.Vectors[i].Amp;

            Script.AppendLine(String.Format(".{0}_Amp_{1} = {2}", TagBase, i+1, GetFormattedTagValue(AmpVal, bConvertAmpsToPrimary ? 2 : 3)));
            // The stored phase goes through the phase-mode translation with Lag and the user's
            // chosen angle mode. It is then written with at most two decimals and no trailing
            // zeros.
            Script.AppendLine(String.Format(".{0}_Phase_{1} = {2}", TagBase, i + 1, GetFormattedTagValue(PhaseAngleModeValueConverter.TranslatePhase(PhaseAngleModeTypes.Lag, App.UserPhaseAngleMode, VC.Vectors[i].Phase), "0.##")));
            // Each vector yields three numbered tags, Amp, Phase and IsOn, indexed from 1 to match
            // the count line below.
            Script.AppendLine(String.Format(".{0}_IsOn_{1} = {2}", TagBase, i+1, GetFormattedTagValue(VC.Vectors[i].IsOn)));
         }
         Script.AppendLine("." + TagBase + "_NumRows = " + GetFormattedTagValue(VC.Vectors.Count));
      }
      /// <summary>
      /// Adds a blank line and a three-line VBScript comment block (lines starting with an
      /// apostrophe) to separate sections of the generated script.
      /// </summary>
      protected void AddCommentHeader(StringBuilder sb, string comment)
      {
         sb.AppendLine("");
         sb.AppendLine("'");
         sb.AppendLine("' " + comment);
         sb.AppendLine("'");
      }
      /// <summary>
      /// The amps value is converted out of base units into the display unit using the configured
      /// CT primary and secondary settings. The decimal count is then picked per unit, so Milli
      /// returns "FormatNumber(x,0)" and Kilo returns "FormatNumber(x,4)".
      /// </summary>
      protected string GetAmpsDispValueTagValue(float val, ElectricalUnits iUnits)
      {
         float PowerFactor;
         float TempVal;
         bool IsThreePhase = false;
         int iNumDec;  //-- Number of decimals to use

         PowerFactor = 1.0f;
         // Single-phase with a power factor of 1; xNom values are relative to the CT secondary.
         TempVal = ElectricalConverterCalcs.ConvertFromBase(val, iUnits,
            IsThreePhase,
            App.RTMSCfg.IsPrimaryEnabledI, App.RTMSCfg.SecondaryI, App.RTMSCfg.PrimaryI,
            PowerFactor);

         // Decimals match 8930 reports
         switch (iUnits)
         {
            case ElectricalUnits.Milli:// "mA":
               iNumDec = 0;
               break;
            case ElectricalUnits.Base:// "A":
               iNumDec = 3;
               break;
            case ElectricalUnits.Kilo:// "kA":
               iNumDec = 4;
               break;
            case ElectricalUnits.xNom:// "xNom":
               iNumDec = 3;
               break;
            // Any unit not listed above gets 3 decimals, the same as Base and xNom.
            default:
               iNumDec = 3;
               break;
         }

         return GetFormattedTagValue(TempVal, iNumDec);
      }
      protected string GetTimeDispValueTagValue(float val, TimeUnits sourceUnits, TimeUnits dispUnits)
      {
         float TempVal;
         int iNumDec;

         // The default line frequency is passed to the converter so that conversions involving
         // cycles can be computed.
         TempVal = TimeUnitConverterCalcs.Convert(val, sourceUnits, dispUnits, App.RTMSCfg.DefaultFreqHz);
         switch (dispUnits)
         {
            // The default label shares the Seconds case, so an unlisted display unit gets 3
            // decimals; Cycles gets 2 and Milliseconds gets 0.
            default:
            case TimeUnits.Seconds:
               iNumDec = 3;
               break;
            case TimeUnits.Milliseconds:
               iNumDec = 0;
               break;
            case TimeUnits.Cycles:
               iNumDec = 2;
               break;
         }

         return GetFormattedTagValue(TempVal, iNumDec);
      }

      #endregion
   }
}
