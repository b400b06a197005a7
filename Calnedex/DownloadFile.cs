using System;
using System.Net;
using System.ComponentModel;
using System.Threading;

namespace Calnedex{
	/// <summary>
	/// Wraps one WebClient and two manual-reset events that are never reset, so after the first
	/// release or abort a later wait on the same instance returns at once.
	/// </summary>
	internal class DownloadFile{

		public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
		WebClient wc;
		readonly ManualResetEvent releaseHandle;
		readonly ManualResetEvent abortHandle;


		public DownloadFile(){
			wc = new WebClient();
			releaseHandle = new ManualResetEvent(false);
			abortHandle = new ManualResetEvent(false);
		}

		// return the message error (= "" if successful)
		public string downloadBlocking(string url, string filename){
			// Stays empty unless the completion handler or the wait result sets a message.
			string error = "";

			// 1) events
			wc.DownloadFileCompleted += delegate(object s, AsyncCompletedEventArgs e) {
				// do whatever on completed (like dispose the WebClient object if no longer needed)
				try{
					// A cancelled download leaves the message empty here; the "Aborted" text comes
					// only from the wait result.
					if(e.Cancelled == true)
						Console.WriteLine("[DownloadFile] download Cancelled");
					else if(e.Error != null)
						error = e.Error.Message;
					else
						error = "";
				}
				catch(Exception err){
					Console.WriteLine("[DownloadFile, DownloadFileCompleted] " + err.Message);
					error = err.Message;
				}
				finally{
					Console.WriteLine("[DownloadFile] file donwloaded");
					// Set even when reading the result throws, so the waiting caller is always
					// released.
					releaseHandle.Set();		// unlock
				}
			};
			wc.DownloadProgressChanged += delegate(object s, DownloadProgressChangedEventArgs e) {
				// e.ProgressPercentage contains the % of file load so far
				// do whatever you want like updating a text block or a progress bar
				Console.WriteLine(e.ProgressPercentage);
				if(DownloadProgressChanged != null)
					DownloadProgressChanged(this, e);
			};
			

			// 2) dowload, more infos on : https://msdn.microsoft.com/en-us/library/ms144191(v=vs.110).aspx
			wc.DownloadFileAsync(new System.Uri(url), filename);
			// no need to catch error because handling it inside evt above


			// 3) wait
			int indexOfHandle = WaitHandle.WaitAny(new WaitHandle[] { releaseHandle, abortHandle}, StaticGlobals.updateVersionTIMEOUT);

			// 4) return
			// 0 = all good
			// 1 = abort
			// 258 if TIME OUT

			if(indexOfHandle == 1)
				error = "Aborted";
				
			else if(indexOfHandle != 0)
				error = "TIME OUT";
			

			// When the wait times out, the download is not cancelled and may still finish later.
			return error;
		}

		public void abort(){
			wc.CancelAsync();		// stop download
			// Cancelling alone would still release the wait through the completion handler with
			// index 0 and an empty message.
			abortHandle.Set();		// Signals the waiting handle to abandon the wait loop
		}
	}
}
