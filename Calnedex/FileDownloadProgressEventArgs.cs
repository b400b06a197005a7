/*
 * Event arguments that carry a single double, percent, which the constructor sets.
 */
using System;

namespace Calnedex{
	public class FileDownloadProgressEventArgs : EventArgs{
		public double percent;
		public FileDownloadProgressEventArgs(double percent){
			this.percent = percent;
		}
	}
}
