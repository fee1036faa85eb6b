using System;
using System.Collections.Generic;
using System.Linq;

namespace EnvironmentVariables
{
    /// <summary>
    /// Observable pattern
    /// </summary>
    public abstract class AbstractObservable<T> : IObservable<T>, IDisposable
    {
        /// <summary>
        /// Guards _observers for Subscribe, Unsubscribe and every notification loop.
        /// </summary>
        private object OBSERVER_LOCK = new object();
        private HashSet<IObserver<T>> _observers = new HashSet<IObserver<T>>();

        /// <summary>
        /// Called after every Subscribe, outside the lock.
        /// </summary>
        protected abstract void onSubscribe();

        /// <summary>
        /// Activates a subscription to this observable
        /// </summary>
        /// <param name="observer">the observer class to notify</param>
        /// <returns>an IDisposable obejct that can be used to unsubscribe, ot is this instance itself</returns>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (OBSERVER_LOCK)
            {
                _observers.Add(observer);
            }
            onSubscribe();
            // The returned disposable is the observable itself, so disposing it ends the whole
            // observable rather than one subscription.
            return this;
        }

        /// <summary>
        /// dispose this and also unsubscribe all regestred listeners
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Unsubscribe for updates, should normaly be called by the observer calss, but is public if the observable needs to unsubscribe it self
        /// </summary>
        /// <param name="observer">the observer that should be unsubscribed</param>
        public void Unsubscribe(IObserver<T> observer)
        {
            lock (OBSERVER_LOCK)
            {
                if (_observers.Contains(observer))
                {
                    _observers.Remove(observer);
                }
            }
        }

        /// <summary>
        /// notifies all observers with a message
        /// </summary>
        /// <param name="message">the message string to send</param>
        protected void NotifyObservers(T message)
        {
            // Observers are called while the lock is held, so an observer that subscribes or
            // unsubscribes from another thread during OnNext blocks until the loop ends. The loop
            // runs over a copy, so doing so on the same thread does not disturb it.
            lock (OBSERVER_LOCK)
            {
                foreach (IObserver<T> observer in _observers.ToList())
                {
                    observer.OnNext(message);
                }
            }
        }

        /// <summary>
        /// Notify all observers that this service has come to an and
        /// </summary>
        protected void NotifyObserversComplete()
        {
            lock (OBSERVER_LOCK)
            {
                foreach (IObserver<T> observer in _observers.ToList())
                {
                    observer.OnCompleted();
                }
            }
        }

        /// <summary>
        /// Notify all observers that an error occoured and the service need to shut down
        /// </summary>
        /// <param name="ex">the exception that occured</param>
        protected void NotifyObserversError(Exception ex)
        {
            lock (OBSERVER_LOCK)
            {
                foreach (IObserver<T> observer in _observers.ToList())
                {
                    observer.OnError(ex);
                }
            }
        }
    }
}
