/*
 * Extension methods that add many items to a list or a queue and remove a given number of items
 * from a queue in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXSALIA.Journal.TFD500.Communication.Utils
{

    public static class CollectionsUtils
    {

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }


        public static void Enqueue<T>(this Queue<T> queue, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                queue.Enqueue(item);
            }
        }


        public static T[] Dequeue<T>(this Queue<T> queue, int amount)
        {
            // Checked before anything is removed, so a bad amount leaves the queue unchanged, and
            // amount 0 returns an empty array. Example: a queue of 3 items with amount 2 returns
            // the two oldest items, oldest first.
            if (queue.Count < amount || amount < 0)
            {
                throw new InvalidOperationException("the amount is invalid");
            }

            IList<T> itemsToDequeue = new List<T>();
            for (int index = 0; index < amount; index += 1)
            {
                itemsToDequeue.Add(queue.Dequeue());
            }

            return itemsToDequeue.ToArray();
        }

    }

}
