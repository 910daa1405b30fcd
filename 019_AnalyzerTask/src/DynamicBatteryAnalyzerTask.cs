/*
 * Turns dynamic battery samples from the collector database into a timeline of battery events and
 * writes it as a delimited V8BATTEVENTS file. Execute reads the samples in the order returned and
 * carries the latest power state, power source and battery readings from one sample to the next.
 * It records an Event each time a resume, suspend or power-source metric appears, with session
 * start and end events at either end. The list then goes, in this order, through Consolidate,
 * which thins events less than 10 seconds apart, AddDurations, which sets each duration, and
 * LogEvents, which writes one line per event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Intel.DCA.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Consolidate ranks these kinds: OS_SSTATE_* events beat all others, AC_* events beat the two
    /// session markers, and a pair of session markers is left alone.
    /// </summary>
    enum EventType
    {
        SESSION_START,
        SESSION_END,
        AC_ON,
        AC_OFF,
        OS_SSTATE_UP,
        OS_SSTATE_DOWN
    }

    /// <summary>
    /// One timeline entry. event_type decides what Consolidate keeps, while System_power_state and
    /// Event_type are the strings written to the output; duration stays 0 until AddDurations sets
    /// it.
    /// </summary>
    class Event
    {
        private EventType eventType;
        public string System_power_state, Event_type;
        private int eventOrder;
        private DateTime eventTime;
        public float battery_percent_remaining;
        /// <summary>
        /// battery_minutes_remaining is -1 until a sample reports it or when the reported value
        /// equals unknownTime; duration is in seconds.
        /// </summary>
        public double battery_minutes_remaining, duration;

        public Event(int order, EventType event_type, DateTime time, string System_power_state, string Event_type, float battery_percent_remaining, double battery_minutes_remaining)
        {
            this.order = order;
            this.event_type = event_type;
            this.time = time;
            this.System_power_state = System_power_state;
            this.Event_type = Event_type;
            this.battery_percent_remaining = battery_percent_remaining;
            this.battery_minutes_remaining = battery_minutes_remaining;
        }

        public EventType event_type
        {
            get { return eventType; }
            set { eventType = value; }
        }

        public int order
        {
            get { return eventOrder; }
            set { eventOrder = value; }
        }

        public DateTime time
        {
            get { return eventTime; }
            set { eventTime = value; }
        }
    }

    public class DynamicBatteryAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "BatteryAnalyserTask";

        public DynamicBatteryAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Get all the data from data collected
            DIRECT_DB_ACCESS dbAccess = new DIRECT_DB_ACCESS();
            MetricsList selectedMetrics = new MetricsList();
            List<MetricData> foundMetrics;

            selectedMetrics.Add_DynamicBattery();
            // The first and last samples' timestamps become the session start and end times, so
            // the result's order sets the timeline's bounds.
            List<SampleData> sampleData = dbAccess.GetSampleData(options.IdcDatabaseFilename, options.Logger, selectedMetrics);

            // Checking for data sanity
            if (!(sampleData.Count > 0))
            {
                // First() and Last() below would throw on an empty list, so an empty result ends
                // the task here with only a warning and no file.
                LogAtlMessage(SvcLogger.LogLevel.WARN, SvcLogger.AtlErrorCodes.INTERNAL_ERROR, "No battery events were extracted from raw data", "V8BATTEVENTS");
                return;
            }

            int c;
            
            // initialize the events list with the session_start event, some default variables, then iteratively add new events based on input change
            c = 0;
            List<Event> events = new List<Event>();
            // These signals hold the latest known state, and every event snapshots them as they
            // stand at its sample; the battery values stay -1 until a sample reports them.
            string signal_power_state = "POWERON", signal_event_type = "AC";
            float signal_battery_percent_remaining = -1;
            double signal_battery_minutes_remaining = -1, unknownTime = 0xffffffff;

            events.Add(new Event(-1, EventType.SESSION_START, sampleData.First().MEASUREMENT_TIMESTAMP, signal_power_state, signal_event_type, signal_battery_percent_remaining, signal_battery_minutes_remaining));

            // Within one sample the battery readings are updated before the event checks, so an
            // event raised by that sample already carries its remaining time and charge. One
            // sample can raise several events with the same timestamp.
            foreach (SampleData sample in sampleData)
            {
                // Operations related to the scenarios of the events
                if ((foundMetrics = sample.GetMetricsById(MetricsMap.metrics.BATT_REMAINING_TIME).ToList()).Count() > 0)
                {
                    // A raw value equal to unknownTime becomes -1; any other is divided by 60, so
                    // 5400 becomes 90.0.
                    signal_battery_minutes_remaining = (unknownTime == foundMetrics[0].ival
                       ? -1
                       : foundMetrics[0].ival / 60.0);
                }

                if ((foundMetrics = sample.GetMetricsById(MetricsMap.metrics.BATT_CHG).ToList()).Count() > 0)
                {
                    // Taken as given, with no scaling, and kept unchanged for samples that lack
                    // this metric.
                    signal_battery_percent_remaining = foundMetrics[0].ival;
                }

                if ((foundMetrics = sample.GetMetricsById(MetricsMap.metrics.OS_RESUME).ToList()).Count() > 0)
                {
                    signal_power_state = "POWERON";
                    events.Add(new Event(c, EventType.OS_SSTATE_UP, sample.MEASUREMENT_TIMESTAMP, signal_power_state, signal_event_type, signal_battery_percent_remaining, signal_battery_minutes_remaining));
                }

                if ((foundMetrics = sample.GetMetricsById(MetricsMap.metrics.OS_SUSPEND).ToList()).Count() > 0)
                {
                    signal_power_state = "POWEROFF";
                    events.Add(new Event(c, EventType.OS_SSTATE_DOWN, sample.MEASUREMENT_TIMESTAMP, signal_power_state, signal_event_type, signal_battery_percent_remaining, signal_battery_minutes_remaining));
                }

                if ((foundMetrics = sample.GetMetricsById(MetricsMap.metrics.POWER_SOURCE).ToList()).Count() > 0)
                {
                    // 0 means DC with an AC_OFF event, any other value AC with AC_ON. An event is
                    // added each time the metric appears, even if the source has not changed.
                    signal_event_type = (foundMetrics[0].ival == 0 ? "DC" : "AC");
                    events.Add(new Event(c, (foundMetrics[0].ival == 0 ? EventType.AC_OFF : EventType.AC_ON), sample.MEASUREMENT_TIMESTAMP, signal_power_state, signal_event_type, signal_battery_percent_remaining, signal_battery_minutes_remaining));   
                }
            }
            // The end event takes the signals as the last sample left them; it takes part in the
            // 10-second check, and Consolidate removes it if it is still last.
            events.Add(new Event(c, EventType.SESSION_END, sampleData.Last().MEASUREMENT_TIMESTAMP, signal_power_state, signal_event_type, signal_battery_percent_remaining, signal_battery_minutes_remaining));

            // Consolidate the event list to remove events that follow the previous one by less than 10 seconds
            Consolidate(events);

            // Add durations (time from an event to the next event) to the events
            AddDurations(events, options);

            // Log the events
            LogEvents(events, options);
        }

        /// <summary>
        /// Returns false after logging when reading the header or writing the file throws, and true
        /// otherwise, including when nothing was written.
        /// </summary>
        private bool LogEvents(List<Event> events, AnalyzerTaskExecutionOptions options)
        {
            // Character code 1 separates fields, both inside the row header and between the event
            // fields appended after it.
            char delimiter = (char)1;
            string dataLine = options.SystemGuid;
            string outputDir = options.CollectorDataLocation;
            string filePrefix = "V8BATTEVENTS";

            try
            {
                //get framework fields from database
                DBQueryEngine query = new DBQueryEngine();
                query.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                string row_header_string;
                query.GetV8RowHeader(options.SystemGuid, out row_header_string, delimiter);
                // The header, read for the system GUID, starts every output line; if reading it
                // throws, nothing is written.
                dataLine = row_header_string;
                query.CloseDBConnection();
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.DATA_PROCESSING_ERROR, "Exception in getting row headers: " + ex.ToString(), "V8BATTEVENTS");
                return false;
            }

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                
                foreach (Event evt in events)
                {
                    //now add event specific fields
                    stringBuilder.Append(dataLine).Append(delimiter);
                    stringBuilder.Append(evt.time.ToString("yyyy-MM-dd HH:mm:ss")).Append(delimiter);
                    stringBuilder.Append(evt.System_power_state).Append(delimiter);
                    stringBuilder.Append(evt.Event_type).Append(delimiter);
                    // StringBuilder formats the double and float values with the current culture's
                    // default number format.
                    stringBuilder.Append(evt.duration).Append(delimiter);
                    stringBuilder.Append(evt.battery_minutes_remaining).Append(delimiter);
                    stringBuilder.Append(evt.battery_percent_remaining);
                    stringBuilder.AppendLine(); 
                }

                // The local time of writing names the file, with an unpadded hour; two runs in the
                // same second get the same name, and File.WriteAllText overwrites the earlier
                // file.
                string file_name = filePrefix.ToUpper() + "_" + String.Format("{0:yyyy-MM-dd-H-mm-ss}", DateTime.Now) + ".V8";
                string fullpath = Path.Combine(outputDir, file_name);

                // An empty event list writes no file but still returns true.
                if (stringBuilder.ToString().Length > 0)
                {
                    // The parameterless UTF8Encoding writes no byte-order mark.
                    System.IO.File.WriteAllText(fullpath, stringBuilder.ToString(), new UTF8Encoding());
                }
                return true;
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INTERNAL_ERROR, "Exception in logging events: " + ex.ToString(), "V8BATTEVENTS");
                return false;
            }
        }

        /// <summary>
        /// Each event gets the seconds until the next one; the last runs until the time parsed from
        /// the row header's final field. Unlike LogEvents, nothing here catches exceptions, so a
        /// failed header read or parse propagates out of Execute.
        /// </summary>
        private void AddDurations(List<Event> breakpoints, AnalyzerTaskExecutionOptions options)
        {
            char delimiter = (char) 1;

            // get row headers from metabucket data
            string row_header_string;
            DBQueryEngine query = new DBQueryEngine();
            query.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
            query.GetV8RowHeader(options.SystemGuid, out row_header_string, delimiter);
            query.CloseDBConnection();

            Event evt1 = breakpoints.First();
            foreach(Event evt2 in breakpoints.Skip(1))
            {
                // Example: events at 10:00:00 and 10:05:30 give the first a duration of 330.
                evt1.duration = (evt2.time - evt1.time).TotalSeconds;
                evt1 = evt2;
            }
            // Convert.ToDateTime parses with the current culture and throws FormatException on a
            // field it cannot read.
            evt1.duration = (Convert.ToDateTime(row_header_string.Split(delimiter).Last()) - evt1.time).TotalSeconds;
        }

        // Consolidate breakpoints to report more meaningful events
        private void Consolidate(List<Event> breakpoints)
        {
            Event evt1 = breakpoints.First(), evt2;
            // The count at entry shows whether this pass removed an event.
            int local_count = breakpoints.Count;
            foreach(Event item in breakpoints.Skip(1))
            {
                evt2 = item;
                // Pairs 10 seconds or more apart are both kept. SESSION_START and SESSION_END can
                // be removed here like any other event.
                if ((evt2.time - evt1.time) < TimeSpan.FromSeconds(10)) // Removing events within less than 10s distances
                {
                    // Example: START at 0s, AC_OFF at 3s, OS_SSTATE_DOWN at 5s. The first pass
                    // removes START, the restart removes AC_OFF, and OS_SSTATE_DOWN remains.
                    if (evt2.event_type == EventType.OS_SSTATE_UP || evt2.event_type == EventType.OS_SSTATE_DOWN) breakpoints.Remove(evt1);// prefer the later power state change in a 10 second interval
                    else if (evt1.event_type == EventType.OS_SSTATE_UP || evt1.event_type == EventType.OS_SSTATE_DOWN) breakpoints.Remove(evt2);
                    else if (evt2.event_type == EventType.AC_ON || evt2.event_type == EventType.AC_OFF) breakpoints.Remove(evt1);// prefer later interaction within 10 seconds
                    else if (evt1.event_type == EventType.AC_ON || evt1.event_type == EventType.AC_OFF) breakpoints.Remove(evt2);

                    if (breakpoints.Count < local_count)
                    {
                        // A List<T> enumerator throws once the list changes, so after a removal
                        // the scan restarts by recursion and this call returns. As a result the
                        // trailing drop below runs once, in the innermost call.
                        Consolidate(breakpoints);
                        return;
                    }
                }
                // evt1 advances only when nothing was removed, since any removal returns above.
                evt1 = evt2;
            }

            // Drop the trailing session end event
            if (breakpoints.Last().event_type == EventType.SESSION_END)
            {
                // Only a SESSION_END still last after consolidation is dropped, and the event
                // before it then runs to the header time in AddDurations.
                breakpoints.RemoveAt(breakpoints.Count - 1);
            }
        }
    }
}
