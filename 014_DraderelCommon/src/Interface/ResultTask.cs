using System;
using System.Collections.Generic;
using Draderel.Common.Exceptions;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// An item handed to a plugin together with the callbacks that report its result: OnSuccess
    /// with the marketplace id, OnError with the errors.
    /// </summary>
    public class ResultTask<V> : ResultTask<V, string, List<ItemError>>
    {
        public ResultTask(V item, Action<string> onSuccess, Action<List<ItemError>> onError)
            : base(item, onSuccess, onError)
        {
        }
    }

    /// <summary>
    /// An item with a success callback taking S and an error callback taking E.
    /// </summary>
    public class ResultTask<V, S, E>
    {
        public V Item { get; private set; }
        public Action<S> OnSuccess { get; private set; }
        public Action<E> OnError { get; private set; }

        public ResultTask(V item, Action<S> onSuccess, Action<E> onError)
        {
            Item = item;
            OnSuccess = onSuccess;
            OnError = onError;
        }
    }
}
