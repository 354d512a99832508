/*
 * Keeps an observable list of Vector objects and applies bulk operations to it: filling with
 * default vectors, appending a range from another array, switching all on or off, copying values
 * across, cloning with optional overrides, and resetting each vector. Append shares the source's
 * Vector objects, whereas MakeDeepCopy builds new ones.
 */
using System;
using System.Collections.ObjectModel;

//--------------------------------------------------------------
namespace RtmsApp.Driver
{
    //------------------------------------------------
    public class VectorArray
    {
        /// <summary>
        /// Observable so bound views see additions; only this class and subclasses may replace the
        /// collection.
        /// </summary>
        public ObservableCollection<Vector> Vectors { get; protected set; } = new ObservableCollection<Vector>();

        public VectorArray(int NumVectors = 0)
        {
            for (int i = 0; i < NumVectors; i++)
                Vectors.Add(new Vector());
        }

        /// <summary>
        /// Adds the source's own objects, not copies; with 3 source vectors, StartNdx 2 and Count 3
        /// it adds Src[2] plus two new vectors, or only Src[2] when the flag is false.
        /// </summary>
        public void Append(VectorArray Src, int StartNdx, int Count, bool bAddNewToMatchCount = true)
        {
            int NumSrc = Src.Vectors.Count;
            for (int i = StartNdx; i < (StartNdx + Count); i++)
            {
                if (i < NumSrc)
                    Vectors.Add(Src.Vectors[i]);
                else if (bAddNewToMatchCount)
                    Vectors.Add(new Vector());
            }
        }

        public void AllOnOff(bool bOn)
        {
            foreach (Vector v in Vectors)
                v.IsOn = bOn;
        }

        /// <summary>
        /// Copies values into existing objects pairwise up to the shorter length, leaving extra
        /// elements on either side untouched and counts unchanged.
        /// </summary>
        public void CopyNoResize(VectorArray Src)
        {
            int Num = Math.Min(Vectors.Count, Src.Vectors.Count);
            for (int i = 0; i < Num; i++)
                Vectors[i].Copy(Src.Vectors[i]);
        }

        /// <summary>
        /// A null source yields null; each vector is cloned first, then any non-null override
        /// replaces that field in every clone.
        /// </summary>
        public static VectorArray MakeDeepCopy(VectorArray Src, float? SetAmp, float? SetPhase = null, bool? SetOn = null)
        {
            VectorArray Ret = null;
            if (Src != null)
            {
                Ret = new VectorArray(0);
                foreach (Vector v in Src.Vectors)
                {
                    Vector v2 = new Vector();
                    v2.Copy(v);
                    if (SetAmp != null)
                        v2.Amp = SetAmp.Value;
                    if (SetPhase != null)
                        v2.Phase = SetPhase.Value;
                    if (SetOn != null)
                        v2.IsOn = SetOn.Value;
                    Ret.Vectors.Add(v2);
                }
            }
            return Ret;
        }

        /// <summary>
        /// Resets every vector in place through its own Init.
        /// </summary>
        public void Init()
        {
            foreach (Vector v in Vectors)
                v.Init();
        }
    }
}
