/*
 * Checks the collection extensions used to gather flash bytes: items keep their order, and a
 * Dequeue of more items than are queued throws without removing any.
 */
using System;
using System.Collections.Generic;
using IXSALIA.Journal.TFD500.Communication.Utils;
using Xunit;

namespace IXSALIA.Journal.TFD500.Communication.Tests
{

    public class CollectionsUtilsTests
    {

        [Fact]
        public void KeepsItemsInOrder()
        {
            IList<int> list = new List<int> { 1 };
            list.AddRange(new[] { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, list);

            var queue = new Queue<int>();
            queue.Enqueue(new[] { 1, 2, 3 });
            // Dequeue takes from the front, so the later Dequeue(1) gets the remaining 3.
            Assert.Equal(new[] { 1, 2 }, queue.Dequeue(2));
            Assert.Equal(new[] { 3 }, queue.Dequeue(1));
        }


        [Fact]
        public void DequeueOfMoreThanQueuedLeavesQueueAsItWas()
        {
            var queue = new Queue<int>(new[] { 1, 2 });
            // Only two items are queued, so asking for three must fail and leave both in place.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue(3));
            Assert.Equal(new[] { 1, 2 }, queue);
        }

    }

}
