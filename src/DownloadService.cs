/*
 * Runs queued download requests one at a time, each made of url and filename pairs written to disk
 * in order. Update moves through a request in steps: it takes the next request, starts one
 * DownloadFile coroutine per sub-request, and waits until that coroutine clears currentSubRequest.
 * When the request's queue is empty it calls the request's callback. A request tied to a monster
 * has its overall progress written to downloadProgress.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DownloadService : MonoBehaviour
{
    const bool debug = true;

    /// <summary>
    /// Null when idle; DownloadFile writes success to it and clears its currentSubRequest.
    /// </summary>
    private Request currentRequest;

    public static DownloadService instance;

    /// <summary>
    /// Float so the division gives fractions, for example 4 files give 0.25 each.
    /// </summary>
    float fileCount = 0;
    float progressPerFile = 0;

    public class SubRequest {
        public string url;
        public string filename;

        public SubRequest(string url, string filename) {
            this.url = url;
            this.filename = filename;
        }
    }

    public class Request {
        public Queue<SubRequest> subRequests;

        public System.Action<bool> callback;

        public DYM_Monster monster;

        public SubRequest currentSubRequest;

        /// <summary>
        /// Starts true, and any failed file sets it false. The remaining files are still attempted,
        /// and the callback gets the result at the end.
        /// </summary>
        public bool success = true;
    }

    

    Queue<Request> requests = new Queue<Request>();

    
    void Awake()
    {
        instance = this;
    }

    void Update() {
        if (currentRequest == null) {
            if (requests.Count > 0) {
                currentRequest = requests.Dequeue();
                fileCount = currentRequest.subRequests.Count;
                // An empty request gives no exception here, and its callback runs on the next
                // frame.
                progressPerFile = 1f / fileCount;
            }
        }
        else {
            if (currentRequest.currentSubRequest == null) {
                if (currentRequest.subRequests.Count > 0) {
                    currentRequest.currentSubRequest = currentRequest.subRequests.Dequeue();
                    // An empty url is skipped, and the next file is taken on the next frame.
                    if (string.IsNullOrEmpty(currentRequest.currentSubRequest.url)) {
                        currentRequest.currentSubRequest = null;
                        return;
                    }
                    Debug.Log("Call " + currentRequest.currentSubRequest.url);

                    Debug.Log("StartCoroutine DownloadFile " + currentRequest.currentSubRequest.filename);
                    StartCoroutine(DownloadFile(currentRequest.currentSubRequest.url, currentRequest.currentSubRequest.filename));
                }
                else {
                    // Called from Update on the main thread, at least a frame after the last file
                    // finished.
                    currentRequest.callback(currentRequest.success);
                    currentRequest = null;
                }
            }
        }
    }

    public void RequestDownload(string url, string filename, System.Action<bool> callback) {
        Request request = new Request();
        request.subRequests = new Queue<SubRequest>();

        SubRequest subRequest = new SubRequest(url, filename);
        request.subRequests.Enqueue(subRequest);

        request.callback = callback;

        requests.Enqueue(request);
    }

    public void RequestDownload(Queue<SubRequest> subRequests, DYM_Monster monster, System.Action<bool> callback) {
        Request request = new Request();

        request.monster = monster;
        // The caller's queue is used directly and is emptied as files are taken from it.
        request.subRequests = subRequests;
        request.callback = callback;

        requests.Enqueue(request);
    }

    private IEnumerator DownloadFile(string url, string filename) {
        try {
            GoogleCloudInterface.working++;

            Debug.Log("Load request " + url);
            using WWW www = new WWW(url);
            while (!www.isDone) {
                if (currentRequest != null && currentRequest.monster != null) {
                    // With 4 files and 2 still queued while the second downloads at half progress:
                    // (4 - 2 - 1 + 0.5) * 0.25 = 0.375.
                    currentRequest.monster.downloadProgress = ((fileCount - currentRequest.subRequests.Count -1) + www.progress) * progressPerFile;
                }
                yield return null;
            }

            // The failure is recorded and an exception ends the coroutine; the finally block still
            // runs, so Update moves on to the next file.
            if (www.error != null) {
                currentRequest.success = false;
                Debug.LogError("failed to download " + url + ": " + www.error);
                throw new System.Exception(www.error);
            }

            // Initialize download directory
            string dirPath = filename.Substring(0, filename.LastIndexOf("/"));
            if (!Directory.Exists(dirPath)) {
                Directory.CreateDirectory(dirPath);
                Debug.Log("The directory '" + dirPath + "' was created successfully at {0}.");
            }

            // write data to file.
            byte[] data = www.bytes;
            using BinaryWriter binWriter = new BinaryWriter(new FileStream(filename, FileMode.Create));
            if (binWriter != null) {
                Debug.Log("Done " + filename);
                binWriter.Write(data);
                binWriter.Close();
            }
            else {
                Debug.Log("create binary file failed");
            }
        }
        finally {
            // Clearing this on both success and failure is what lets Update start the next file.
            currentRequest.currentSubRequest = null;
            GoogleCloudInterface.working--;
        }
    }
}
