using System;
using System.Collections.Generic;
using UnityEngine;


namespace IxvoVo
{
    public class SortedValuesList<T> : List<T> where T : IComparable<T>
    {
        new public void Add(T item)
        {
            if (Count == 0)
            {
                base.Add(item);
                return;
            }

            // These variables are used to lookup the index of the item in the list

            // start, end and mid are indexes into the list
            int start = 0;
            int end = this.Count - 1;

            // mid is the index to start searching
            int mid = (end + start) / 2;

            // index is the index where the item is inserted
            int index = -1;

            // result is the compareTo result of item with the item at index mid
            int result;

            // typically the searches needed is log 2 numberOfElements
            // this binary search is actually a slight variation which does not 
            // stop when an element exactly one less than the input item is found.
            // This is because we need the index where the item should be moved
            // so its location to put an element exactly one less than the input 
            // item would give us that index

            do
            {
                result = item.CompareTo(this[mid]);
                if (result == 0)
                {
                    index = mid;
                    break;
                }
                else if (result < 0)
                {
                    end = mid;
                }
                else
                {
                    start = mid + 1;
                }
                mid = (end + start) / 2;

                // we keep searching until the result is less than zero and there is only one element
                // being investigated, this is an element that is one less than the input item

            } while (!(result < 0 && end - start <= 0) && !(result > 0 && end - start < 0));

            if (result == 0)
                index = mid;
            else if (result < 0)
                index = start;
            else
                index = end + 1;

            Insert(index, item);
        }

    }


}
