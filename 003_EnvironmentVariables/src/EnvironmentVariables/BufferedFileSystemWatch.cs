/*
 * Wraps a FileSystemWatcher on one directory, queues its raw events and replays them in arrival
 * order on a background task. They come out through this object's own Created, Changed, Deleted
 * and Renamed events, with this object as sender. StartingProcessQueue and ProcessQueueFinished
 * bracket each run of that task, which keeps going while events keep coming. When the watcher
 * reports an error, it blocks while polling for the directory and rebuilds the watcher with the
 * same path, filter and subdirectory setting. If it gives up, it raises MaxRetryAttemptsReached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

namespace EnvironmentVariables
{
    public class BufferedFileSystemWatch : IDisposable
    {
        public const int ERROR_FILE_NOT_FOUND = 2;

        /// <summary>
        /// Guards only the isProcessing flag; QUEUE_LOCK guards messageQueue, so queue access never
        /// waits on the flag.
        /// </summary>
        private readonly object PROCESS_LOCK = new object();
        private readonly object QUEUE_LOCK = new object();
        private LinkedList<FileSystemEventArgs> messageQueue = new LinkedList<FileSystemEventArgs>();
        /// <summary>
        /// Replaced on reconnect; the properties and Dispose act on whichever instance is current.
        /// </summary>
        private FileSystemWatcher watcher;
        private bool isProcessing = false;

        public BufferedFileSystemWatch(string dir)
        {
            watcher = new FileSystemWatcher(dir);
            watcher.Created += watch;
            watcher.Changed += watch;
            watcher.Deleted += watch;
            watcher.Renamed += watch_Renamed;
            watcher.EnableRaisingEvents = true;
            watcher.Error += Watcher_Error;
        }

        /// <summary>
        /// A buffer overflow, which means events were lost, and any unrecognised error both lead to
        /// the reconnect loop. A native file-not-found error is only logged and returns.
        /// </summary>
        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            Exception ex = e.GetException();
            
            if (ex.GetType() == typeof(InternalBufferOverflowException))
            {
                Console.WriteLine("File System Watcher internal buffer overflow at " + DateTime.Now + "\r\n");
            }
            else if(ex is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)ex).NativeErrorCode == ERROR_FILE_NOT_FOUND)
            {
                Console.WriteLine(ex.Message);
                return;
            }
            else
            {
                Console.WriteLine("Watched directory, " + watcher.Path + ", not accessible at " + DateTime.Now + "\r\n");
            }
            // Runs on the thread that raised Error and holds it until the watcher is back or the
            // retries run out.
            NotAccessibleError(watcher, e);
        }

        private void NotAccessibleError(FileSystemWatcher source, ErrorEventArgs e)
        {
            
            source.EnableRaisingEvents = false;
            // The recreated watcher gets every handler again, so all event kinds still arrive
            // after a reconnect.
            source.Created -= watch;
            source.Error -= Watcher_Error;
            int retrys = 2880; //Amout of try for a max period 24 hours
            // 30,000 ms between tries, so 2880 tries cover 86,400 s.
            int timeBetweenRetrys = 30 * 1000;
            int currentTry = 0;

            String path = source.Path;
            String filter = source.Filter;
            bool includeSubs = source.IncludeSubdirectories;
            // Loops while the directory is missing or the current watcher is not raising events. A
            // successful rebuild leaves EnableRaisingEvents true and ends the loop, and a failure
            // in the catch below sets it false so the loop retries.
            while ((!Directory.Exists(source.Path) || !source.EnableRaisingEvents) && currentTry < retrys)
            {
                currentTry++;
                try
                {
                    source.EnableRaisingEvents = false;
                    if (!Directory.Exists(source.Path))
                    {
                        Console.WriteLine("Directory " + source.Path + " inaccessible at " + DateTime.Now.ToString("HH:mm:ss"));
                        System.Threading.Thread.Sleep(timeBetweenRetrys);
                    }
                    else
                    {
                        // The old watcher is disposed before its replacement is made, so two
                        // watchers do not feed the queue at once.
                        source.Dispose();
                        source = null;


                        
                        source = new FileSystemWatcher();

                        ((System.ComponentModel.ISupportInitialize)(source)).BeginInit();
                        // Between BeginInit and EndInit the watcher defers starting, so setting
                        // EnableRaisingEvents before Path does not start it without a path.
                        source.EnableRaisingEvents = true;
                        source.Filter = filter;
                        source.Path = path;
                        source.IncludeSubdirectories = includeSubs;

                        source.Created += watch;
                        source.Changed += watch;
                        source.Deleted += watch;
                        source.Renamed += watch_Renamed;
                        source.Error += Watcher_Error;
                        watcher = source;

                        ((System.ComponentModel.ISupportInitialize)(source)).EndInit();
                        Console.WriteLine("Try to Restart RaisingEvents Watcher at " + DateTime.Now.ToString("HH:mm:ss"));
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Restart Service unavailable " + ex.StackTrace + " at " + DateTime.Now.ToString("HH:mm:ss"));
                    source.EnableRaisingEvents = false;
                    System.Threading.Thread.Sleep(timeBetweenRetrys);
                }
            }
            // Only when the retries ran out without a restart.
            if (!Directory.Exists(source.Path) || !source.EnableRaisingEvents)
            {
                Console.WriteLine("Max retry attempts reached.");
                OnMaxRetryAttemptsReached();
            }
        }
        
        private void OnMaxRetryAttemptsReached()
        {
            if (MaxRetryAttemptsReached != null)
            {
                MaxRetryAttemptsReached(this, new EventArgs());
            }
        }
        
        private void watch(object sender, FileSystemEventArgs e)
        {
            AddToQueue(e);
        }

        private void watch_Renamed(object sender, RenamedEventArgs e)
        {
            AddToQueue(e);
        }

        public String Path
        {
            get
            {
                return watcher.Path;
            }
        }

        public bool EnableRaisingEvents
        {
            get
            {
                return watcher.EnableRaisingEvents;
            }
            set
            {
                watcher.EnableRaisingEvents = value;
            }
        }

        public int InternalBufferSize
        {
            get
            {
                return watcher.InternalBufferSize;
            }
            set
            {
                watcher.InternalBufferSize = value;
            }
        }

        public bool IncludeSubdirectories
        {
            get
            {
                return watcher.IncludeSubdirectories;
            }
            set
            {
                watcher.IncludeSubdirectories = value;
            }
        }

        public string Filter
        {
            get
            {
                return watcher.Filter;
            }
            set
            {
                watcher.Filter = value;
            }
        }

        /// <summary>
        /// Only the watcher is disposed; a run already in progress keeps raising queued events
        /// until the queue is empty.
        /// </summary>
        public void Dispose()
        {
            watcher.Dispose();
        }

        public event FileSystemEventHandler Created;

        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Deleted;
        public event RenamedEventHandler Renamed;

        public event EventHandler StartingProcessQueue;
        public event EventHandler ProcessQueueFinished;

        public event EventHandler MaxRetryAttemptsReached;

        /// <summary>
        /// Events that arrive while a run is in progress are only appended, and the running loop
        /// picks them up; a new task starts only when IsProcessing reads false.
        /// </summary>
        private void AddToQueue(FileSystemEventArgs args)
        {
            Push(args);
            if (!IsProcessing)
            {
                IsProcessing = true;
                OnProcessQueueStarting();
                Task.Factory.StartNew(
                    processQueue,
                    TaskCreationOptions.LongRunning
                    | TaskCreationOptions.AttachedToParent);
            }
        }

        private void processQueue()
        {
            // The initial 100 ms pause lets a burst of events collect before the first one is
            // raised.
            System.Threading.Thread.Sleep(100);
            FileSystemEventArgs args = null;
            while ((args = Pop()) != null)
            {
                OnEventThrown(args);
                // When the queue is empty the loop waits 500 ms and polls again. Events spaced
                // closer than that are handled by the same run, and ProcessQueueFinished fires
                // about half a second after the last one.
                if (BufferCount == 0)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            IsProcessing = false;
            OnProcessQueueFinished();
        }

        /// <summary>
        /// RenamedEventArgs is tested first, and other args are routed by ChangeType. An event with
        /// no subscriber is dropped, not kept.
        /// </summary>
        private void OnEventThrown(FileSystemEventArgs args)
        {
           
            if (args is RenamedEventArgs && Renamed != null)
            {
                Renamed(this, (RenamedEventArgs)args);
            }
            else
            {
                if (args.ChangeType == WatcherChangeTypes.Changed && Changed != null)
                {
                    Changed(this, args);
                }
                else
                {
                    if (args.ChangeType == WatcherChangeTypes.Created && Created != null)
                    {
                        Created(this, args);
                    }
                    else
                    {
                        if (args.ChangeType == WatcherChangeTypes.Deleted && Deleted != null)
                        {
                            Deleted(this, args);
                        }
                    }
                }
            }
        }

        private void OnProcessQueueFinished()
        {
            if (ProcessQueueFinished != null)
            {
                ProcessQueueFinished(this, new EventArgs());
            }
        }

        private void OnProcessQueueStarting()
        {
            if (StartingProcessQueue != null)
            {
                StartingProcessQueue(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns null on an empty queue, which ends the processing loop.
        /// </summary>
        private FileSystemEventArgs Pop()
        {
            FileSystemEventArgs popedArg = null;
            lock (QUEUE_LOCK)
            {
                if (messageQueue.Count > 0) {
                    popedArg = messageQueue.First.Value;
                    messageQueue.RemoveFirst();
                }
            }
            return popedArg;
        }

        private void Push(FileSystemEventArgs args)
        {
            lock (QUEUE_LOCK)
            {
                messageQueue.AddLast(args);
            }
        }

        private int BufferCount
        {
            get
            {
                int result = 0;
                lock (QUEUE_LOCK)
                {
                    result = messageQueue.Count;
                }
                return result;
            }
        }

        private bool IsProcessing
        {
            get
            {
                lock (PROCESS_LOCK) { return isProcessing; }
            }
            set
            {
                lock(PROCESS_LOCK) { isProcessing = value; }
            }
        }
    }
}
