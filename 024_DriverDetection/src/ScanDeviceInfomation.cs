/*
 * Exports the device list from the collector's SQLite database as an XML file for upload.
 * DeviceQuery merges the string and integer counter tables and keeps the four device inputs. It
 * then takes each device's latest sample time and pivots the samples of that time into one row.
 * ScanDeviceInfomation turns each row into a Device element whose attributes are the result's
 * column names.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intel.DCA.Common;

namespace DriverDetection {
    public partial class DriverDetectionTask {
        /// <summary>
        /// The devices that the collector recorded (inputs DEVINTERFACE:::DEV_GUID::, DEVICE_HW_NAME,
        /// DEVICE_FRIENDLY_NAME and STATUS, one device per PRIVATE_DATA), each with the values of its latest sample.
        /// </summary>
        private const string DeviceQuery = @"
            with samples as (
                select c.PRIVATE_DATA as device, c.MEASUREMENT_TIME as time, i.INPUT_DESCRIPTION as input, c.VALUE as value
                from INPUTS i inner join (
                    select MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID from COUNTERS_STRING_TIME_DATA
                    union all select MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID from COUNTERS_ULL_TIME_DATA) c
                on i.ID_INPUT = c.ID_INPUT and i.SESSION_ID = c.SESSION_ID
                where i.INPUT_DESCRIPTION in ('DEVINTERFACE:::DEV_GUID::', 'DEVINTERFACE:::DEVICE_HW_NAME::',
                                              'DEVINTERFACE:::DEVICE_FRIENDLY_NAME::', 'DEVINTERFACE:::STATUS::')
            ),
            latest as (select device, max(time) as time from samples group by device)
            select datetime(l.time) as MEASUREMENT_TIME,
                   max(case when s.input = 'DEVINTERFACE:::DEV_GUID::' then s.value end) as DEV_GUID,
                   max(case when s.input = 'DEVINTERFACE:::DEVICE_HW_NAME::' then s.value end) as DEVICE_HW_NAME,
                   max(case when s.input = 'DEVINTERFACE:::DEVICE_FRIENDLY_NAME::' then s.value end) as DEVICE_FRIENDLY_NAME,
                   max(case when s.input = 'DEVINTERFACE:::STATUS::' then s.value end) as STATUS
            from latest l inner join samples s on s.device = l.device and s.time = l.time
            group by l.device
            order by l.device";

        /// <summary>
        /// Scans the device information that the collector database holds and saves it as
        /// SURV8_DeviceInformation.xml (root Devices, one Device element per device) in the upload folder.
        /// </summary>
        protected void ScanDeviceInfomation(AnalyzerTask.AnalyzerTaskExecutionOptions options) {
            var logger = options.Logger;

            try {
                logger.Log(SvcLogger.LogLevel.Info, "Scanning device information starts");
                DataTable devices;
                // The connection closes at the end of this block, before the XML is built from the
                // in-memory table.
                using (DBQueryEngine db = new DBQueryEngine()) {
                    db.InitDBConnection(options.IdcDatabaseFilename, logger);
                    // An input with no sample at the device's latest time comes back null. It ends
                    // up as an empty attribute value, because Convert.ToString gives "" for
                    // DBNull.
                    devices = db.RetrieveTableData(DeviceQuery);
                }

                logger.Log(SvcLogger.LogLevel.Info, "device count: " + devices.Rows.Count);
                // With no devices the file is still written, holding only an empty Devices
                // element.
                XElement root = new XElement("Devices", devices.Rows.Cast<DataRow>().Select(row =>
                    new XElement("Device", devices.Columns.Cast<DataColumn>().Select(column => new XAttribute(column.ColumnName, Convert.ToString(row[column]))))));
                // An existing file of that name is replaced.
                root.Save(Path.Combine(options.UploadDataLocation, VersionPrefix + "DeviceInformation.xml"));
            } catch (Exception ex) {
                logger.Log(SvcLogger.LogLevel.Error,
                    "Error while scanning device information. Details: " + ex.ToString());
            }
        }
    }
}
