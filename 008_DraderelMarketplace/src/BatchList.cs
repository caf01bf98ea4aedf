/*
 * Collects values, each paired with its success and error callbacks, and passes them as a batch to
 * the onBatch callback. A batch is sent when it reaches batchSize or when Flush is called. Callers
 * must call Flush themselves to send a final partial batch. Each of the three variants keeps one
 * pending collection that is emptied after each send.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace
{
    public class BatchDictionaryList<K, V>
    {
        private readonly int batchSize;
        private readonly Action<K, List<ResultTask<V>>> onBatch;
        private readonly Dictionary<K, List<ResultTask<V>>> batchList = new Dictionary<K, List<ResultTask<V>>>();

        public BatchDictionaryList(int batchSize, Action<K, List<ResultTask<V>>> onBatch)
        {
            this.batchSize = batchSize;
            this.onBatch = onBatch;
        }

        public void Add(K key, V value, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            batchList.Add(key, new ResultTask<V>(value, onSuccess, onError));
            // When one key reaches batchSize, Flush sends every key, so other keys' partial
            // batches also go out early.
            if (batchList.Get(key).Count >= batchSize)
            {
                Flush();
            }
        }

        public void Flush()
        {
            // Flush does nothing when the collection is empty. If onBatch throws, Clear is skipped
            // and everything stays queued.
            if (batchList.Count > 0)
            {
                foreach (var item in batchList)
                {
                    onBatch(item.Key, item.Value);
                }

                batchList.Clear();
            }
        }
    }

    public class BatchList<V>
    {
        private readonly int batchSize;
        private readonly Action<List<ResultTask<V>>> onBatch;
        private readonly List<ResultTask<V>> batchList = new List<ResultTask<V>>();

        public BatchList(int batchSize, Action<List<ResultTask<V>>> onBatch)
        {
            this.batchSize = batchSize;
            this.onBatch = onBatch;
        }

        public void Add(V value, Action<String> onSuccess, Action<List<ItemError>> onError)
        {
            batchList.Add(new ResultTask<V>(value, onSuccess, onError));
            // With batchSize 3, the third Add sends a three-item batch and leaves the list empty.
            // A batchSize of 0 or less sends each item on its own.
            if (batchList.Count >= batchSize)
            {
                Flush();
            }
        }

        public void Flush()
        {
            if (batchList.Count > 0)
            {
                // onBatch receives the field itself, and that list is cleared as soon as onBatch
                // returns. The callback must copy any items it needs to keep.
                onBatch(batchList);
                batchList.Clear();
            }
        }
    }

    public class BatchList<V, S, E>
    {
        private readonly int batchSize;
        private readonly Action<List<ResultTask<V, S, E>>> onBatch;
        private readonly List<ResultTask<V, S, E>> batchList = new List<ResultTask<V, S, E>>();

        public BatchList(int batchSize, Action<List<ResultTask<V, S, E>>> onBatch)
        {
            this.batchSize = batchSize;
            this.onBatch = onBatch;
        }

        public void Add(V value, Action<S> onSuccess, Action<E> onError)
        {
            batchList.Add(new ResultTask<V, S, E>(value, onSuccess, onError));
            if (batchList.Count >= batchSize)
            {
                Flush();
            }
        }

        public void Flush()
        {
            if (batchList.Count > 0)
            {
                // As in BatchList<V>, the list passed here is emptied once onBatch returns.
                onBatch(batchList);
                batchList.Clear();
            }
        }
    }
}
