using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{    
    /// <summary>
    /// Class for generating Action requests telegrams from method descriptors.
    /// </summary>
    public class CosemMethodDescriptorsCollection
    {
        private List<CosemMethodDecsriptorWithParamters> methods =
            new List<CosemMethodDecsriptorWithParamters>();

        public CosemMethodDescriptorsCollection(
             CosemMethodDecsriptorWithParamters[] attributes)
        {
            // A null array throws here, because the constructor does not check its input.
            for (int i = 0; i < attributes.Length; i++)
                methods.Add(attributes[i]);
        }


        /// <summary>
        /// Return number of method descriptors.
        /// </summary>
        public int MethodDescriptorsCount
        {
            get
            {
                return methods.Count;
            }
        }


        /// <summary>
        /// Current index of collection. 
        /// It is used to navigate through the methods collection.
        /// </summary>
        public int CurrentIndex { get; set; }


        /// <summary>
        /// Return collection of next methods that can fit into Action request with list.
        /// </summary>
        /// <param name="maxPDUSize">Maximal length of request PDU.</param>
        /// <param name="multipleReferences">True if LN referencing is used.</param>
        /// <param name="ciphered">True if request will be ciphered.</param>
        /// <param name="authentized">True if request will be authentized.</param>
        /// <returns>Collection of methods.</returns>
        public CosemMethodDecsriptorWithParamters[] GetNextMethodsForActionRequestWithList(
            ushort maxPDUSize,
            bool multipleReferences, bool ciphered, bool authentized)
        {
            List<CosemMethodDecsriptorWithParamters> methods = new List<CosemMethodDecsriptorWithParamters>();
            
            // Without multiple references only the current method is considered for a batch.
            int count = multipleReferences ? this.methods.Count : Math.Min(CurrentIndex + 1, this.methods.Count);
            

            while (CurrentIndex < count)
            {
                methods.Add(getCurrentMethodAndMoveToNext());

                // A method that overflows is removed and CurrentIndex steps back, so it leads the
                // next batch. An empty result means a single method alone is too large.
                if (DlmsFramesLength.LenghtOfActionReqWithList(methods, ciphered, authentized) > maxPDUSize)
                {
                    CurrentIndex--;
                    methods.Remove(methods.Last());
                    return methods.ToArray();
                }
            }

            return methods.ToArray();
        }

        /// <summary>
        /// Return collection of next methods with first data block.
        /// </summary>
        /// <param name="maxPDUSize">Maximal length of request PDU.</param>
        /// <param name="multipleReferences">True if LN referencing is used.</param>
        /// <param name="ciphered">True if request will be ciphered.</param>
        /// <param name="authentized">True if request will be authentized.</param>
        /// <returns>Collection of methods</returns>
        public CosemMethodDecsriptorWithParamters[] GetNextMethodsForActionRequestWithDataBlock(
            ushort maxPDUSize,
            bool multipleReferences, bool ciphered, bool authentized)
        {
            List<CosemMethodDecsriptorWithParamters> methods = new List<CosemMethodDecsriptorWithParamters>();           

            int count = multipleReferences ? MethodDescriptorsCount : Math.Min(CurrentIndex + 1, MethodDescriptorsCount);

            while (CurrentIndex < count)
            {
                methods.Add(getCurrentMethodAndMoveToNext());

                // The parameter data size is passed as 0, so only the header and descriptors are
                // measured. The single-reference branch measures the first method of the whole
                // collection, this.methods[0], not of the local batch.
                int length = multipleReferences ?
                    DlmsFramesLength.LenghtOfActionReqWithListAndFirstPbBlock(methods,
                                                                             0, ciphered, authentized) :
                    DlmsFramesLength.LenghtOfActionReqWithFirstPbBlock(this.methods[0],
                                                                              0, ciphered, authentized);

                if (length > maxPDUSize)
                {
                    CurrentIndex--;
                    methods.Remove(methods.Last());
                    return methods.ToArray();
                }
            }

            return methods.ToArray();
        }

        /// <summary>
        /// This returns the element at the old CurrentIndex and leaves the index on the next one.
        /// </summary>
        private CosemMethodDecsriptorWithParamters getCurrentMethodAndMoveToNext()
        {
            CurrentIndex++;
            return methods[CurrentIndex - 1];
        }


        /// <summary>
        /// Return true if the methods with data will not fit into one action request for transport layer.
        /// </summary>
        /// <param name="maxPDUSize">Max PDU  size.</param>
        /// <param name="multipleReferences">True for multipleb reference used.</param>
        /// <param name="ciphered">True if telegram is ciphered.</param>
        /// <param name="authentized">True if telegram is authentized.</param>
        /// <returns>True if methods will not fit.</returns>
        public bool CheckIfDataWillFitIntoOneActionRequest(ushort maxPDUSize, bool multipleReferences,
            bool ciphered, bool authentized)
        {
            // This returns true when the methods do NOT fit. Here CurrentIndex is not reset, so
            // the scan starts wherever the index currently is.
            if (MethodDescriptorsCount == 1)
                return maxPDUSize < DlmsFramesLength.LenghtOfActionReqNormal(methods[0], ciphered, authentized);
            else
            {
                while (CurrentIndex < MethodDescriptorsCount)
                {
                    if (GetNextMethodsForActionRequestWithList(maxPDUSize, multipleReferences, ciphered, authentized).Length == 0)
                        return true;
                }
            }
            return false;
        }
    }
}
