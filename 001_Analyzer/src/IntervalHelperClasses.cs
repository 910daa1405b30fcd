/*
 * Provides the sliding-window machinery and the numeric passes that Interval runs over its sample
 * files. Window is a fixed odd-size ring, and SampleIterator walks each file's samples through it,
 * calling the subclass's AtSample once per sample with the current element centred where possible.
 * The subclasses derive disk and network bandwidth, peak process IO rates, per-process busy marks,
 * busy/idle times and rescaled busy times. CtrData carries one counter's settings and results in
 * and out of a pass; statistics_t merges results by sums or maxima and saves and restores them in
 * a fixed field order.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Analyzer
{
	public partial class Interval
	{
		#region Window
		/// <summary>
		/// Generic Iterator Class
		/// Window class for Interval
		/// </summary>
		/// <typeparam name="T"></typeparam>
		internal class Window<T>
		{
			/// <summary>
			/// Ring buffer whose indexer counts from firstidx, so this[0] is the oldest element
			/// held.
			/// </summary>
			T[] elements; //windows as array
			int lastidx;
			int firstidx;
			int curidx;
			/// <summary>
			/// size / 2, e.g. 1 for a window of 3. When the window slides, the current index stops
			/// here so the current element stays in the middle.
			/// </summary>
			int mididx;		// Don't count on it, but it's here for now

			int size; //size of window

			//Property: Size()
			internal int Size
			{
				get
				{
					return size;
				}
			}

			//read accesor to any element inside the window
			internal T this[int item]
			{
				get
				{
					if (item < 0 || item >= size)
						throw (new Exception("Window index out of range"));

					// E.g. with size 3 and firstidx 2, this[0] is elements[2] and this[1] is
					// elements[0].
					int idx = (firstidx + item) % size;
					return elements[idx];
				}
			}

			internal T CurElem
			{
				get
				{
					return this[curidx];
				}
			}

			//Property: Current()
			internal int Current
			{
				get
				{
					return curidx;
				}
			}
			//Property: Middle()
			internal int Middle
			{
				get
				{
					return mididx;
				}
			}

			//constructor
			internal Window(int wsize)
			{
				// The size must be odd and at least 1, so that a middle element exists; 1, 3 and 5
				// are accepted, while 0 and 2 throw.
				if (wsize < 1 || ((wsize & 1) == 0))
					throw new Exception("Window size error");
				size = wsize;
				elements = new T[wsize];
				lastidx = 0;
				firstidx = 0;
				curidx = -1;
				mididx = (wsize >> 1);
			}

			//fill one element into window
			internal void Fill(ref T elem)
			{
				// Fill does not wrap. After Clear, isamples calls it exactly Size times.
				if (lastidx > size)
					throw new Exception("Window overflow");
				elements[lastidx++] = elem;
			}

			//advance the window by one element
			internal void Advance(ref T elem)
			{
				// Writes over the oldest slot and moves firstidx on. curidx climbs by one per call
				// until it reaches the middle; with size 1 it is 0 after the first call, so
				// CurElem is the element just added.
				lastidx %= size;
				elements[lastidx] = elem;
				lastidx++;
				firstidx++;
				firstidx %= size;
				if (curidx < mididx)
					curidx++;
			}

			//advance the current index by one
			internal void Advance()
			{
				// Moves the current index without sliding. It is used for a file's first and last
				// Middle samples, where the window cannot be centred.
				if (curidx >= size)
					throw (new Exception("Window index out of range"));
				curidx++;
			}

			//clear the window for new filling
			internal void Clear()
			{
				// Only the indexes are reset; old elements stay in the array until they are
				// overwritten.
				lastidx = 0;
				firstidx = 0;
				curidx = -1;
			}
		} //Window
		#endregion Window

		#region SampleIterator
		/// <summary>
		/// window abstract class
		/// Window Interval sample information
		/// </summary>
        internal abstract class SampleIterator
		{
			internal struct welem
			{
				/// <summary>
				/// ctrDuration is the number of seconds since the previous sample. procDuration is
				/// the number of seconds since the last sample that carried process data.
				/// </summary>
				internal Sample sample;
				internal double ctrDuration;
				internal double procDuration;
			}
			/// <summary>
			/// True until the first AtSample of each file.
			/// </summary>
			internal bool newFile;
			internal DateTime filestart;
			internal Window<welem> window;

			internal abstract void AtSample();

			//constructor
			internal SampleIterator(int wsize)
			{
				window = new Window<welem>(wsize);
			}

			internal SampleIterator()
			{
				window = new Window<welem>(1);
			}

			//window iterator
			internal void isamples(List<filesamples_t> filesamples)
			{
				// Runs file by file, and the window and durations restart in each file, so a
				// file's first sample has a ctrDuration of 0. Files with fewer samples than the
				// window are skipped entirely.
				for (int F = 0; F < filesamples.Count; F++)
				{
					window.Clear();
					newFile = true;
					filestart = filesamples[F].starttime;
					List<Sample> _samples = filesamples[F].samples;
					if (_samples.Count < window.Size)
						continue;

					//timestamps for counters
					double lasttime = _samples[0].timestamp;

					//timestamp for processes
					double proctime = _samples[0].timestamp;

					//fill the first window: special code for first window
					if (window.Size > 1)
					{
						// Loads the first Size samples; their durations are measured from sample
						// 0.
						for (int i = 0; i < window.Size; i++)
						{
							welem e1;
							e1.ctrDuration = _samples[i].timestamp - lasttime;
							e1.procDuration = _samples[i].timestamp - proctime;
							e1.sample = _samples[i];
							window.Fill(ref e1);
							lasttime = _samples[i].timestamp;
							if (_samples[i].procs != null)
								proctime = _samples[i].timestamp;
						}
					}
					lasttime = _samples[0].timestamp;

					//special code for window of size 1
					if (window.Size == 1)
					{
						for (int i = 0; i < _samples.Count; i++)
						{
							welem e1;
							e1.ctrDuration = _samples[i].timestamp - lasttime;
							e1.procDuration = _samples[i].timestamp - proctime;
							e1.sample = _samples[i];
							window.Advance(ref e1);
							AtSample();
							lasttime = _samples[i].timestamp;
							if (_samples[i].procs != null)
								proctime = _samples[i].timestamp;
							newFile = false;
						}
					}
					else //remaining windows of size > 1
					{
						for (int i = 0; i < _samples.Count; i++)
						{
							// E.g. size 3 and 10 samples: for i = 0 and 1 only the current index
							// moves; for i = 2 to 8 sample i+1 slides in and the middle element is
							// current; at i = 9 the current index moves to the newest. AtSample
							// thus sees samples 0 to 9 as current, each once, in order.
							if ((i <= window.Middle) || (i >= (_samples.Count - window.Middle)))
							{
								window.Advance();
								lasttime = window[window.Size - 1].sample.timestamp;
							}
							else
							{
								welem e1;
								int next = i + window.Middle;
								e1.ctrDuration = _samples[next].timestamp - lasttime;
								e1.procDuration = _samples[next].timestamp - proctime;
								lasttime = _samples[next].timestamp;
								if (_samples[next].procs != null)
									proctime = _samples[next].timestamp;
								e1.sample = _samples[next];
								window.Advance(ref e1);
							}
							AtSample();
							newFile = false;
						}
					}
				} //For all files
			} //isamples

		} //SampleIterator
		#endregion SampleIterator

		#region hidden_classes
		//
		// CtrData
		//
		internal struct CtrData
		{
			/// <summary>
			/// A CtrData entry holds one counter: ctr is its slot in Sample.ctrvals; divisor is its
			/// delivered bandwidth, or 100 for the processor; and pct is val / divisor when
			/// confidence &gt; 0, otherwise 0. A sample is busy for this counter when pct ≥ cutoff;
			/// e.g. a divisor of 50 and val 30 give 0.6 ≥ 0.5. CtrData is a struct, so the passes
			/// change entries through their arrays.
			/// </summary>
			internal int ctr;
			internal double maxval;
			internal double divisor;
			internal int confidence;
			internal double val;
			internal double busy;
			internal int nbusy;
			internal double ratio;
			internal double cutoff;

			internal double pct
			{
				get
				{
					// With confidence 0 the counter always reads 0 and never makes a sample busy,
					// except when its cutoff is 0 or less.
					return confidence > 0 ? val / divisor : 0;
				}
			}

			internal CtrData(int name)
			{
				ctr = name;
				divisor = 0.0;
				confidence = 0;
				val = 0.0;
				busy = 0.0;
				nbusy = 0;
				ratio = 0.0;
				cutoff = 0.5;
				maxval = 0.0;
			}
			internal CtrData(int name, double d, int c)
			{
				ctr = name;
				divisor = d;
				confidence = c;
				val = 0.0;
				busy = 0.0;
				nbusy = 0;
				ratio = 0.0;
				cutoff = 0.5;
				maxval = 0.0;
			}
			internal CtrData(int name, double d, int c, double r, double cut)
			{
				ctr = name;
				divisor = d;
				confidence = c;
				ratio = r;
				val = 0.0;
				busy = 0.0;
				nbusy = 0;
				cutoff = cut;
				maxval = 0.0;
			}

		}  // CtrData

		#region STATISTICS_T
		/// <summary>
		/// save and restore must handle the fields in the same order and with the same types, or a
		/// restored value lands in the wrong field.
		/// </summary>
		internal struct statistics_t
		{
			internal double DeliveredNetBandwidth;
			internal double DeliveredDiskBandwidth;
			internal int NetBandwidthConfidence;
			internal int DiskBandwidthConfidence;
			internal double MaxNetBandwidth;
			internal double MaxDiskBandwidth;
			internal double BusyTime;
			internal double IdleTime;
			internal double BusyNet;
			internal double BusyDisk;
			internal double BusyProc;
			internal double BackgroundLoad;
			internal double MaxProcIORate;
			internal double RealTime;
			internal double ProcessorIdleTime;

			internal void save(BinaryWriter bw)
			{
				bw.Write(DeliveredNetBandwidth);
				bw.Write(DeliveredDiskBandwidth);
				bw.Write(NetBandwidthConfidence);
				bw.Write(DiskBandwidthConfidence);
				bw.Write(MaxNetBandwidth);
				bw.Write(MaxDiskBandwidth);
				bw.Write(BusyTime);
				bw.Write(IdleTime);
				bw.Write(BusyNet);
				bw.Write(BusyDisk);
				bw.Write(BusyProc);
				bw.Write(BackgroundLoad);
				bw.Write(MaxProcIORate);
				bw.Write(RealTime);
				bw.Write(ProcessorIdleTime);
			}
			internal void restore(BinaryReader br)
			{
				DeliveredNetBandwidth = br.ReadDouble();
				DeliveredDiskBandwidth = br.ReadDouble();
				NetBandwidthConfidence = br.ReadInt32();
				DiskBandwidthConfidence = br.ReadInt32();
				MaxNetBandwidth = br.ReadDouble();
				MaxDiskBandwidth = br.ReadDouble();
				BusyTime = br.ReadDouble();
				IdleTime = br.ReadDouble();
				BusyNet = br.ReadDouble();
				BusyDisk = br.ReadDouble();
				BusyProc = br.ReadDouble();
				BackgroundLoad = br.ReadDouble();
				MaxProcIORate = br.ReadDouble();
				RealTime = br.ReadDouble();
				ProcessorIdleTime = br.ReadDouble();
			}

			internal void MergeNet(double newnetbw, int newnetconf, double newmax)
			{
				// Higher confidence wins, and at equal confidence the higher bandwidth wins. E.g.
				// 80 at confidence 2 merged with 60 at confidence 3 gives 60 at confidence 3. The
				// maximum is kept separately.
				if (
						(newnetconf > NetBandwidthConfidence) ||
						((newnetconf == NetBandwidthConfidence) &&
						(newnetbw > DeliveredNetBandwidth))
				   )
				{
					NetBandwidthConfidence = newnetconf;
					DeliveredNetBandwidth = newnetbw;
				}
				MaxNetBandwidth = Math.Max(MaxNetBandwidth, newmax);
			}

			internal void MergeDisk(double newdiskbw, int newdiskconf, double newmax)
			{
				if (
						(newdiskconf > DiskBandwidthConfidence) ||
						((newdiskconf == DiskBandwidthConfidence) &&
						(newdiskbw > DeliveredDiskBandwidth))
				   )
				{
					DiskBandwidthConfidence = newdiskconf;
					DeliveredDiskBandwidth = newdiskbw;
				}
				MaxDiskBandwidth = Math.Max(MaxDiskBandwidth, newmax);
			}

			internal void MergeRealTime(double newtime)
			{
				RealTime += newtime;
			}

			internal void MergeProcessorIdleTime(double newtime)
			{
				ProcessorIdleTime += newtime;
			}

			internal void MergeSampleTimes(double newbusy, double newidle, double newbusynet, double newbusydisk, double newbusyproc)
			{
				// Times add up across merges, whereas load and IO rate keep their maximum.
				BusyTime += newbusy;
				IdleTime += newidle;
				BusyNet += newbusynet;
				BusyDisk += newbusydisk;
				BusyProc += newbusyproc;
			}

			internal void MergeLoad(double newbgload)
			{
				BackgroundLoad = Math.Max(BackgroundLoad, newbgload);
			}

			internal void MergeIORate(double newiorate)
			{
				MaxProcIORate = Math.Max(MaxProcIORate, newiorate);
			}
			internal void Merge(statistics_t newstats)
			{
				MergeNet(newstats.DeliveredNetBandwidth, newstats.NetBandwidthConfidence, newstats.MaxNetBandwidth);
				MergeDisk(newstats.DeliveredDiskBandwidth, newstats.DiskBandwidthConfidence, newstats.MaxDiskBandwidth);
				MergeRealTime(newstats.RealTime);
				MergeSampleTimes(newstats.BusyTime, newstats.IdleTime, newstats.BusyNet, newstats.BusyDisk, newstats.BusyProc);
				MergeLoad(newstats.BackgroundLoad);
				MergeIORate(newstats.MaxProcIORate);
				MergeProcessorIdleTime(newstats.ProcessorIdleTime);
			}
		}  //STATISTICS_T
		#endregion STATISTICS_T

		#region PUBLIC_DATATYPES
		//
		// PUBLIC DATATYPES
		//
		public enum cpstateTypes
		{
			/// <summary>
			/// The declaration order sets the order of the state column when CStateData and
			/// PStateHistNode records are sorted.
			/// </summary>
			cpBusy, cpIdle, cpC0, cpC1, cpC2, cpC3, cpP, cpUnknown
		}
		public struct filesamples_t
		{
			public string path;
			public bool file_is_summary;
			internal List<Sample> samples;
			public ulong pcFrequency;
			public System.DateTime starttime;
			public System.DateTime endtime;
			public string[] ctrpaths;
			public string[] samplestrings;
			public System.TimeSpan duration;
		} //filesamples_t
		internal struct cpstate_ctrSample
		{
			internal int idx;
			internal cpstateTypes cpType;
			internal string cpInstance;
			internal double val;
		} //cpstate_ctrSample
        public enum wifiSampleTypes
        {
            wifiState, wifiError, wifiConnBssid, wifiConnInterfaceGuid, wifiConnInterfaceCard, 
            wifiConnLinkSpeed, wifiConnLevel, wifiConnSecurity, wifiConnCypher, wifiConnAuthentication, 
            wifiConnProfile, wifiApBssid, wifiApFrequency, wifiApLevel, wifiUnknown
        }
		public struct wifi_ctrSample
		{
			internal int idx;
			internal wifiSampleTypes wifiType;
            internal string wifiString;
            internal int val;
		} //wifi
		internal struct ctrSample
		{
			internal int idx;
			internal double dval;
		}
		/// <summary>
		/// Totals and per-second rates for one process within one sample record; several records
		/// that fold into one process add together here.
		/// </summary>
		internal struct procSample
		{
			internal int procidx;
			internal ulong IORead;
			internal ulong IOWrite;
			internal ulong IOOther;
			internal double ProcKernel;
			internal double ProcUser;
			internal double ProcPF;
			internal double IOReadRate;
			internal double IOWriteRate;
			internal double IOOtherRate;
			internal double ProcKernelRate;
			internal double ProcUserRate;
			internal double ProcPFRate;
		}//procSample
		internal class Sample
		{
			/// <summary>
			/// Seconds from the file start. ctrvals always has three slots, and each list stays
			/// null when the record has no such entries, which the passes test for.
			/// </summary>
			internal double timestamp;
			internal double[] ctrvals;
			internal List<ctrSample> other_ctrvals;
			internal List<procSample> procs;
			internal List<cpstate_ctrSample> cpstates_ctrvals;
			internal List<wifi_ctrSample> wifi_ctrvals;
		}  //Sample

		#endregion PUBLIC_DATATYPES

		#region Comparers
		// Sorts the files by their start time
		internal class mycomparer1 : IComparer<filesamples_t>
		{
			public int Compare(filesamples_t d1, filesamples_t d2)
			{
				// Orders file entries by start time only.
				return d1.starttime.CompareTo(d2.starttime);
			}
		} //mycomparer1

		// Sorts the processes by the given criterion
		internal class mycomparer : IComparer<SampleProcess>
		{
			private ProcessSortType _sort;

			internal mycomparer(ProcessSortType sort)
			{
				_sort = sort;
			}

			/// <summary>
			/// p2 is compared with p1 for IO, processor time and busy time, so these sort
			/// descending; invocations and name sort ascending.
			/// </summary>
			public int Compare(SampleProcess p1, SampleProcess p2)
			{
				switch (_sort)
				{
					case ProcessSortType.ByInvocations:
						return p1.nInvocations.CompareTo(p2.nInvocations);
					case ProcessSortType.ByIO:
						return p2.IOBytes.CompareTo(p1.IOBytes);
					case ProcessSortType.ByName:
						return p1.MainModule.Name.CompareTo(p2.MainModule.Name);
					case ProcessSortType.ByProcessorTime:
						return p2.ProcessorTime.CompareTo(p1.ProcessorTime);
					case ProcessSortType.ByBusyTime:
						return p2.Busytime.CompareTo(p1.Busytime);
					default:
						return 0;
				}
			}
		} //mycomparer

		// Sorts the modules by their file name
		internal class modcomparer : IComparer<SampleModule>
		{
			public int Compare(SampleModule p1, SampleModule p2)
			{
				// Lowercased names, matching the comparison in the ChangedModules merge walk.
				return p1.FileName.ToLowerInvariant().CompareTo(p2.FileName.ToLowerInvariant());
			}
		} //modcomparer
		#endregion Comparers

		#region Compute_Classes

		//Compute the sample iterator values
		//used for generating bandwidth numbers, generating busy and idle times
		// and generating per-proces stats
		private class ComputeProcIO : SampleIterator
		{
			/// <summary>
			/// Window of 1. duration adds up procDuration over samples with process data, and
			/// IOmaxrate keeps the largest per-process (read + write) / procDuration; samples with
			/// a duration of 0 take no part in the maximum.
			/// </summary>
			double duration;
			ulong _IObytes;
			double IOmaxrate;
			int ctrdisk;
			int ctrnet;

			internal double AveIORate
			{
				get { return _IObytes / duration; }
			}
			internal double MaxIORate { get { return IOmaxrate; } }

			internal ComputeProcIO(int ctrd, int ctrn)
				: base()
			{
				ctrdisk = ctrd;
				ctrnet = ctrn;
			}

			internal override void AtSample()
			{
				Sample curElem = this.window.CurElem.sample;
				if (window.CurElem.sample.procs != null)
				{
					duration += this.window.CurElem.procDuration;
					for (int j = 0; j < curElem.procs.Count; j++)
					{
						ulong iobytes = curElem.procs[j].IORead + curElem.procs[j].IOWrite;

						_IObytes += iobytes;

						if (window.CurElem.procDuration > 0)
							IOmaxrate = Math.Max(IOmaxrate, iobytes / window.CurElem.procDuration);
					} //for j
				} //current sample has process elements
			} //AtSample

		} //ComputeProcIO

		private class MarkProcSamples : SampleIterator
		{
			/// <summary>
			/// A process sample is busy when its IO rate is at least 30% of the maximum rate, or
			/// its processor seconds are at least 0.3 / cores of the available core-seconds. E.g. 2
			/// s on 4 cores gives 8 core-seconds; 1 s of CPU is 0.125 ≥ 0.075, so the sample is
			/// busy.
			/// </summary>
			const double IObusyThreshold = 0.3;
			const double SingleProcBusyThreshold = 0.3;
			private double MaxIORate;
			private List<SampleProcess> _procs;
			private double procBusyThreshold;
			private int _nprocessors;

			internal MarkProcSamples(double rate, List<SampleProcess> procs, int ncores)
			{
				MaxIORate = rate;
				_procs = procs;
				_nprocessors = ncores;
				procBusyThreshold = SingleProcBusyThreshold / _nprocessors;
			}

			internal override void AtSample()
			{
				Sample curElem = this.window.CurElem.sample;
				if (this.window.CurElem.sample.procs != null)
				{
					for (int j = 0; j < curElem.procs.Count; j++)
					{
						double duration = window.CurElem.procDuration;

						if (duration <= 0) continue; // Ignore zero duration samples....

						int procidx = curElem.procs[j].procidx;
						ulong iobytes = curElem.procs[j].IORead + curElem.procs[j].IOWrite;

						double procbytes = curElem.procs[j].ProcKernel + curElem.procs[j].ProcUser;

						double iorate = iobytes / duration;
						double realtimeinsecs = duration * _nprocessors;
						double iofrac = iorate / MaxIORate;
						double procfrac = procbytes / realtimeinsecs;

						if ((iofrac >= IObusyThreshold) || (procfrac >= procBusyThreshold))
						{
							_procs[procidx].Nbusy++;
							_procs[procidx].Busytime += duration;
						}
						else
						{
							_procs[procidx].Nidle++;
						}
					} //for j if process info available
				} //current sample has process elements
			} //AtSample

		} //MarkProcSamples

		private class ComputeRateCounters : SampleIterator
		{
			/// <summary>
			/// Twenty histogram buckets across 0 to maxval. Buckets below 6, i.e. under 30% of the
			/// maximum, are never chosen as the top bucket.
			/// </summary>
			const int nbuckets = 20;
			const int minbucket = 6;

			private struct ctrdata
			{
				internal int[] histogram;
				internal int maxbucket;
				internal double bottom;
				internal double top;
			}

			ctrdata[] d;
			CtrData[] _ctrs;
			double realtime;

			//THREE PASSES
			private enum phase
			{
				findmax = 0,
				computehistogram = 1,
				findbest = 2,
				nphases = 3
			}

			phase computephase;

			List<filesamples_t> filesamples;

			//pointers to three sample functions
			private delegate void samplefunc();

			private samplefunc[] samplefuncs;

			//METHODS
			//Property: Seconds()
			internal double RealTime
			{
				get
				{
					return realtime;
				}
			}

			internal ComputeRateCounters(List<filesamples_t> fs, CtrData[] ctrs, int wsize)
				: base(wsize)
			{
				filesamples = fs;
				_ctrs = ctrs;
				int nctrs = ctrs.Length;
				d = new ctrdata[nctrs];
				for (int j = 0; j < nctrs; j++)
				{
					d[j].histogram = new int[nbuckets];
					_ctrs[j].confidence = 0;
					_ctrs[j].divisor = 0.0;
				}

				//initialize sample functions
				samplefuncs = new samplefunc[(int)phase.nphases];
				samplefuncs[(int)phase.findmax] = new samplefunc(AtSampleMax);
				samplefuncs[(int)phase.computehistogram] = new samplefunc(AtSampleHist);
				samplefuncs[(int)phase.findbest] = new samplefunc(AtSampleBest);
			} //ComputeRateCounters

			//execute three passes
			//the samples are read into the window from the sample files,
			//whereupon the current phase's sample function is called
			internal void docompute()
			{
				// Runs three passes over the same files: find each counter's maximum, build its
				// histogram, then pick the best peak. Each pass needs the results of the one
				// before.
				computephase = phase.findmax;
				isamples(filesamples);

				// This prevents problems computing histogram
				for (int c = 0; c < d.Length; c++)
					if (_ctrs[c].maxval == 0.0) _ctrs[c].maxval = 1.0;

				computephase = phase.computehistogram;
				isamples(filesamples);

				//find the largest bucket that contains at least 2 samples
				//but buckets less than minbucket are ignored
				for (int j = 0; j < d.Length; j++)
				{
					int i;
					// Picks the highest bucket with at least two samples. If none qualifies, i
					// ends at 5, and the last pass skips that counter, leaving confidence and
					// divisor at 0. E.g. maxval 100 and bucket 17 give bottom 85 and top 90.
					for (i = nbuckets - 1; i >= minbucket; i--)
					{
						if (d[j].histogram[i] >= 2)
							break;
					}
					d[j].maxbucket = i;
					d[j].bottom = _ctrs[j].maxval / nbuckets * i;
					d[j].top = _ctrs[j].maxval / nbuckets * (i + 1);
				}
				//compute the bandwidth as the first maximum value
				//within the top histogram bucket
				computephase = phase.findbest;
				isamples(filesamples);
			} //docompute

			internal override void AtSample()
			{
				samplefuncs[(int)computephase]();
			} //AtSample()

			//pass 1: find the maximum value of each counter
			private void AtSampleMax()
			{
				// Real time is added only in this first pass, so the three passes do not count it
				// three times.
				realtime += this.window.CurElem.ctrDuration;
				for (int j = 0; j < d.Length; j++)
				{
					_ctrs[j].maxval = Math.Max(this.window.CurElem.sample.ctrvals[_ctrs[j].ctr], _ctrs[j].maxval);
				}
			} //AtSampleMax


			//pass 2: generate a histogram for each counter across its range
			private void AtSampleHist()
			{
				for (int j = 0; j < d.Length; j++)
				{
					double val = this.window.CurElem.sample.ctrvals[_ctrs[j].ctr];
					// E.g. val 43 and max 100 give 8.6, ceil 9, bucket 8. A value equal to the max
					// lands in bucket 19, and 0 stays in bucket 0.
					double bbv = (val / _ctrs[j].maxval) * nbuckets;
					if (bbv != 0.0)
						bbv = Math.Ceiling(bbv) - 1.0;
					int bucket = (int)bbv;
					d[j].histogram[bucket]++;
				}
			} //AtSampleHist


			//pass 3: for each counter, find the largest value
			//in the largest "populated" histogram bucket
			private void AtSampleBest()
			{
				for (int j = 0; j < d.Length; j++)
				{
					// Takes the peak within each 3-wide window. If the peak is at least the bottom
					// of the chosen bucket, its confidence is 1 plus the neighbours on each side
					// that stay within 90% of it without a break. E.g. [95, 100, 92] gives
					// confidence 3 and divisor 100. Higher confidence replaces the stored result,
					// and a tie keeps the larger value.
					if (d[j].maxbucket < minbucket)
						continue;
					int idx = _ctrs[j].ctr;
					double bv = -1.0;
					int bi = -1;
					for (int i = 0; i < window.Size; i++)
					{
						if (window[i].sample.ctrvals[idx] > bv)
						{
							bv = window[i].sample.ctrvals[idx];
							bi = i;
						}
					}
					if (bv < d[j].bottom)
						continue;
					int confidence = 1;
					for (int i = bi - 1; i >= 0; i--)
					{
						double pv = window[i].sample.ctrvals[idx];
						if (pv < 0.9 * bv)
							break;
						confidence++;
					}
					for (int i = bi + 1; i < window.Size; i++)
					{
						double pv = window[i].sample.ctrvals[idx];
						if (pv < 0.9 * bv)
							break;
						confidence++;
					}
					if (confidence > _ctrs[j].confidence)
					{
						_ctrs[j].confidence = confidence;
						_ctrs[j].divisor = bv;
					}
					else if (confidence == _ctrs[j].confidence)
						if (bv > _ctrs[j].divisor)
							_ctrs[j].divisor = bv;
				} //for all counters
			} //AtSampleBest
		} //ComputeRateCounters
		/// <summary>
		/// Classifies each sample as busy when any counter's pct reaches its cutoff. The sample's
		/// duration then goes to the busy total and to the counter with the highest pct; otherwise
		/// it goes to the idle total.
		/// </summary>
		private class ComputeTimes : SampleIterator
		{
			private CtrData[] _ctrs;
			private double busytime;
			private double idletime;
			private double realtime;
			private int nbusy;
			private int nidle;
			private int nsamples;

			internal double BusyTime
			{
				get
				{
					return busytime;
				}
			}

			internal double IdleTime
			{
				get
				{
					return idletime;
				}
			}

			internal ComputeTimes(CtrData[] ctrs)
				: base()
			{
				_ctrs = ctrs;
				// Clears the per-counter busy totals, since the array may carry values from an
				// earlier pass.
				for (int c = 0; c < ctrs.Length; c++)
				{
					_ctrs[c].busy = 0.0;
					_ctrs[c].nbusy = 0;
				}
				busytime = 0.0;
				realtime = 0.0;
				idletime = 0.0;
				nbusy = 0;
				nidle = 0;
				nsamples = 0;
			}

			internal override void AtSample()
			{
				for (int c = 0; c < _ctrs.Length; c++)
				{
					_ctrs[c].val = window.CurElem.sample.ctrvals[_ctrs[c].ctr];
				}
				realtime += this.window.CurElem.ctrDuration;
				nsamples++;

				//determine if the sample is busy or idle
				bool busy = false;
				for (int c = 0; c < _ctrs.Length; c++)
				{
					busy = busy || (_ctrs[c].pct >= _ctrs[c].cutoff);
				}

				if (busy)
				{
					busytime += this.window.CurElem.ctrDuration;
					nbusy++;
					//find the busiest counter and add the time to its subtotals
					double cutbusy = 0.0;
					int cutidx = -1;
					for (int c = 0; c < _ctrs.Length; c++)
					{
						if (_ctrs[c].pct > cutbusy)
						{
							cutbusy = _ctrs[c].pct;
							cutidx = c;
						}
					}
					// cutidx is always found here, because a busy sample has some pct at least its
					// cutoff, and every cutoff used by IntervalHelper is above 0.
					_ctrs[cutidx].busy += this.window.CurElem.ctrDuration;
					_ctrs[cutidx].nbusy++;
				}
				else
				{
					idletime += this.window.CurElem.ctrDuration;
					nidle++;
				}
			}
		} //ComputeTimes

		// Busy time the samples would take with the counters scaled by their ratios
		private class ComputeNewTimes : SampleIterator
		{
			/// <summary>
			/// Replays busy samples with each counter scaled by its ratio. It adds up the new
			/// durations in busytime and credits each one to the counter with the largest scaled
			/// share.
			/// </summary>
			private CtrData[] _ctrs;
			private double busytime;

			internal double NewBusy
			{
				get
				{
					return busytime;
				}
			}

			internal ComputeNewTimes(CtrData[] ctrs)
				: base()
			{
				_ctrs = ctrs;
				busytime = 0.0;
			}

			/// <summary>
			/// scaled = duration × (1 + pct × (ratio − 1)); e.g. 2 s, pct 0.5 and ratio 1.4 give 2
			/// × 1.2 = 2.4 s. The longest scaled duration over all counters becomes the sample's
			/// new duration. Idle samples and samples with a duration of 0 are left out.
			/// </summary>
			internal override void AtSample()
			{
				for (int c = 0; c < _ctrs.Length; c++)
					_ctrs[c].val = window.CurElem.sample.ctrvals[_ctrs[c].ctr];

				//only busy samples are scaled
				bool busy = false;
				for (int c = 0; c < _ctrs.Length; c++)
					busy = busy || (_ctrs[c].pct >= _ctrs[c].cutoff);
				if (!busy)
					return;

				double duration = window.CurElem.ctrDuration;
				if (duration == 0.0)
					return;

				//the longest scaled duration wins
				double newDuration = -1.0;
				for (int c = 0; c < _ctrs.Length; c++)
				{
					double scaled = duration * (1.0 + _ctrs[c].pct * (_ctrs[c].ratio - 1.0));
					newDuration = Math.Max(scaled, newDuration);
				}
				busytime += newDuration;

				//add the time to the counter with the largest share
				double maxShare = -1.0;
				int maxIdx = -1;
				for (int c = 0; c < _ctrs.Length; c++)
				{
					double share = _ctrs[c].pct * _ctrs[c].ratio * (duration / newDuration);
					if (share > maxShare)
					{
						maxShare = share;
						maxIdx = c;
					}
				}
				_ctrs[maxIdx].busy += newDuration;
				_ctrs[maxIdx].nbusy++;
			}
		} //ComputeNewTimes
		#endregion Compute_Classes

		#endregion hidden_classes

	} //Interval class
}
