using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{    /// <summary>
     /// Helper class used for generating more Set request telegrams from attributes and data value for this attributes.
     /// </summary>
    public class CosemAttributeValueCollection
    {
        /// <summary>
        /// Pairs are kept in the order given, and CurrentIndex walks this list across successive
        /// calls.
        /// </summary>
        private List<CosemAttributeValue> attributesWithValues = 
            new List<CosemAttributeValue>();
        
        public CosemAttributeValueCollection(
            CosemAttributeDecsriptorWithSelection[] attributes,DlmsType[] values)
        {

            // Extra values beyond the number of attributes are allowed and ignored, while fewer
            // values than attributes is rejected.
            if (attributes == null || values == null || values.Length < attributes.Length)
                throw new ArgumentException("Invalid length attributes or values for creating collection.");

            for (int i = 0; i < attributes.Length; i++)
                attributesWithValues.Add(new CosemAttributeValue(attributes[i], values[i]));
        }


        /// <summary>
        /// Get collection of attributes with values.
        /// </summary>
        public CosemAttributeValue[] AttributeValues 
        {
            get
            {
                return attributesWithValues.ToArray();
            }
        }

        /// <summary>
        /// Return number of attributes for setting.
        /// </summary>
        public int AttributesCount
        {
            get
            {
                return attributesWithValues.Count;
            }
        }

      
        /// <summary>
        /// Current index of collection. 
        /// It is used to navigate through the attributes collection.
        /// </summary>
        public int CurrentIndex { get; private set; }

        /// <summary>
        /// Reset current index to first position.
        /// </summary>
        public void ResetCurrentIndex()
        {
            CurrentIndex = 0;
        }

        /// <summary>
        /// Return collection of next attributes that can fit into Set request with list.
        /// </summary>
        /// <param name="maxPDUSize">Maximal length of request PDU.</param>
        /// <param name="multipleReferences">True if LN referencing is used.</param>
        /// <param name="ciphered">True if request will be ciphered.</param>
        /// <param name="authentized">True if request will be authentized.</param>
        /// <returns>Collection of attributes.</returns>
        public CosemAttributeValue[] GetNextAttributesForSetRequestWithList(
            ushort maxPDUSize,
            bool multipleReferences, bool ciphered, bool authentized)
        {
            // The loop adds attributes greedily and drops the last one once the encoded request
            // exceeds maxPDUSize. CurrentIndex is stepped back so that attribute starts the next
            // call.
            List<CosemAttributeValue> attributes = new List<CosemAttributeValue>();

            // Without multiple references only the first attribute is ever taken. Once
            // CurrentIndex reaches 1, the calls return empty arrays.
            int count = multipleReferences ? attributesWithValues.Count : 1;
            

            while (CurrentIndex < count)
            {
                attributes.Add(getCurrentAttributeAndMoveToNext());

                if (DlmsFramesLength.LenghtOfSetReqWithList(attributes, ciphered, authentized) > maxPDUSize)
                {
                    // The rollback keeps CurrentIndex pointing at the first unsent attribute. An
                    // empty result means even a single attribute does not fit.
                    CurrentIndex--;
                    attributes.Remove(attributes.Last());
                    return attributes.ToArray();
                }              
            }

            return attributes.ToArray();
        }


        /// <summary>
        /// Return collection of next attributes with first data block.
        /// </summary>
        /// <param name="maxPDUSize">Maximal length of request PDU.</param>
        /// <param name="multipleReferences">True if LN referencing is used.</param>
        /// <param name="ciphered">True if request will be ciphered.</param>
        /// <param name="authentized">True if request will be authentized.</param>
        /// <returns>Collection of attributes</returns>
        public CosemAttributeValue[] GetNextAttributesForSetRequestWithDataBlock(
            ushort maxPDUSize,
            bool multipleReferences, bool ciphered, bool authentized)
        {
            List<CosemAttributeValue> attributes = new List<CosemAttributeValue>();           

            int count = multipleReferences ? AttributesCount : 1;

            while (CurrentIndex < count)
            {
                attributes.Add(getCurrentAttributeAndMoveToNext());
                // The data size is passed as 0, so only the request header and descriptors are
                // measured, not the values. The single-reference case always measures the first
                // attribute of this batch.
                int length = multipleReferences ?
                   DlmsFramesLength.LenghtOfSetReqWithListAndFirstDataBlock(attributes.Select(av => av.Attribute).ToArray(),
                                                                                  0, ciphered, authentized) :
                   DlmsFramesLength.LenghtOfSetReqWithFirstDataBlock(attributes[0].Attribute,
                                                                              0, ciphered, authentized);

                if (length > maxPDUSize)
                {
                    CurrentIndex--;
                    attributes.Remove(attributes.Last());
                    return attributes.ToArray();
                }
            }

            return attributes.ToArray();
        }


        /// <summary>
        /// This increments first and then reads the previous slot, so the caller receives the
        /// element at the old CurrentIndex.
        /// </summary>
        private CosemAttributeValue getCurrentAttributeAndMoveToNext()
        {
            CurrentIndex++;
            return attributesWithValues[CurrentIndex - 1];
        }

        /// <summary>
        /// Return true if the attributes with data will not fit into one Set request.
        /// </summary>
        /// <param name="maxPDUSize">Max PDU  size.</param>
        /// <param name="multipleReferences">True for multipleb reference used.</param>
        /// <param name="ciphered">True if telegram is ciphered.</param>
        /// <param name="authentized">True if telegram is authentized.</param>
        /// <returns>True if attributes will not fit.</returns>
        public bool CheckIfDataWillFitIntoOneSetRequest(ushort maxPDUSize, bool multipleReferences,
            bool ciphered, bool authentized)
        {
            // The doc comment reads in reverse, because this returns true when the data does NOT
            // fit. With one attribute the normal Set request size is the deciding measure.
            if (AttributesCount == 1)
                return maxPDUSize < DlmsFramesLength.LenghtOfSetReqNormal(attributesWithValues[0], ciphered, authentized);
            else
            {
                // This resets the index and then consumes it, so CurrentIndex is left at the end
                // or at the point of failure, and callers must reset it before batching.
                ResetCurrentIndex();
                while(CurrentIndex < AttributesCount )
                {
                    // An empty batch means the current attribute alone exceeds maxPDUSize, so the
                    // whole set cannot be sent as lists. Without multiple references this also
                    // returns true once the first batch is done.
                    if (GetNextAttributesForSetRequestWithList(maxPDUSize,multipleReferences, ciphered, authentized).Length == 0)
                        return true;
                }
            }
            return false;
        }      
    }
}
