/*
 * Wraps a readable, non-empty stream and raises ProgressChanged with a whole-number percentage as
 * reads move through it.
 */
namespace CommonLib.HelperCode.IO{
	using System;
	using System.ComponentModel;
	using System.IO;

	public class ReadProgressStream : ContainerStream
	{
		private int _lastProgress;

		/// <summary>
		/// Constructs a progress tracking input stream.
		/// </summary>
		/// <param name="stream">Required</param>
		public ReadProgressStream(Stream stream)
			: base(stream)
		{
			if (stream.Length <= 0 || !stream.CanRead)
			{
				throw new ArgumentException("stream");
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = base.Read(buffer, offset, count);

			if (ProgressChanged != null)
			{
				// The percentage is truncated: Position 150 of Length 400 gives 37. The event
				// fires only when this rises above the last reported value, so 0% is never sent.
				int progress = (int)((Position * 100.0) / Length);
				if (progress > _lastProgress)
				{
					_lastProgress = progress;
					ProgressChanged(this, new ProgressChangedEventArgs(_lastProgress, null));
				}
			}
			return n;
		}

		public event ProgressChangedEventHandler ProgressChanged;
	}
}
