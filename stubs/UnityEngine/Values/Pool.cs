// Stand-in for UnityEngine.Pool.ObjectPool<T>: a stack of released objects with Unity's callbacks and limits.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly Stack<T> inactive;
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet, actionOnRelease, actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        /// <summary>
        /// This stub accepts a null createFunc and a maxSize of zero or less, unlike Unity, which
        /// throws ArgumentNullException and ArgumentException for them.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            inactive = new Stack<T>(defaultCapacity);
            this.createFunc = createFunc;
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
        }

        public T Get()
        {
            T element = inactive.Count == 0 ? createFunc() : inactive.Pop();
            actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (collectionCheck && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize) inactive.Push(element);
            else actionOnDestroy?.Invoke(element);
        }

        public void Clear()
        {
            foreach (var element in inactive) actionOnDestroy?.Invoke(element);
            inactive.Clear();
        }

        public void Dispose() => Clear();
    }
}
