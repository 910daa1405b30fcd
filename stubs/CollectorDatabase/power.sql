-- Rows for the C-state and power-state tasks (035 CStateAnalyzerTask, 037 SystemPowerStateAnalyzerTask),
-- loaded after example.sql: processor time of two logical processors in session 1 and of processor 0 in a
-- second session on the next day; idle periods and a suspend with resume in session 1.
--   sqlite3 idc.sqlite < power.sql

INSERT INTO DB_META_DATA ("KEY", VALUE, SESSION_ID) VALUES
    ('OPEN_TIME_UTC', '2024-03-05 07:00:00', 2), ('CLOSE_TIME_UTC', '2024-03-05 09:00:00', 2),
    ('OPEN_TIME_LOCAL', '2024-03-05 08:00:00', 2), ('CLOSE_TIME_LOCAL', '2024-03-05 10:00:00', 2);

INSERT INTO INPUT_LIBRARIES (ID_INPUT_LIBRARY, NAME, FILE_NAME, VERSION, SESSION_ID) VALUES
    (10, 'SYSTEMPOWERSTAT', 'systempowerstat.dll', '1.0', 1), (6, 'OSIL', 'osil.dll', '1.0', 2);

INSERT INTO INPUTS (ID_INPUT, ID_INPUT_LIBRARY, INPUT_NAME, INPUT_DESCRIPTION, SESSION_ID) VALUES
    (64, 6, 'PROCESSOR_TIME', 'OS:PROCESSOR::% PROCESSOR TIME::0', 1),
    (65, 6, 'PROCESSOR_TIME', 'OS:PROCESSOR::% PROCESSOR TIME::1', 1),
    (64, 6, 'PROCESSOR_TIME', 'OS:PROCESSOR::% PROCESSOR TIME::0', 2),
    (100, 10, 'IDLE_ON', 'OS:::IDLE_ON::', 1), (101, 10, 'IDLE_OFF', 'OS:::IDLE_OFF::', 1),
    (102, 10, 'SSTATE_DOWN', 'OS:::SSTATE_DOWN::', 1), (103, 10, 'SSTATE_UP', 'OS:::SSTATE_UP::', 1);

INSERT INTO COUNTERS_DOUBLE_TIME_DATA (MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID) VALUES
    ('2024-03-04 09:00:00', 64, 12.5, 0, 1), ('2024-03-04 09:30:00', 64, 97.5, 0, 1),
    ('2024-03-04 09:00:00', 65, 0, 0, 1), ('2024-03-04 09:30:00', 65, 100, 0, 1),
    ('2024-03-05 08:00:00', 64, 50, 0, 2), ('2024-03-05 08:30:00', 64, 60, 0, 2), ('2024-03-05 09:00:00', 64, 70, 0, 2);

-- The value of an S-state event is its detail: 3 suspend, 6 resume.
INSERT INTO COUNTERS_ULL_TIME_DATA (MEASUREMENT_TIME, ID_INPUT, VALUE, PRIVATE_DATA, SESSION_ID) VALUES
    ('2024-03-04 10:00:00', 100, 0, 0, 1), ('2024-03-04 10:20:00', 101, 0, 0, 1),
    ('2024-03-04 11:00:00', 100, 0, 0, 1), ('2024-03-04 11:00:05', 102, 3, 0, 1),
    ('2024-03-04 12:00:00', 103, 6, 0, 1), ('2024-03-04 12:00:30', 101, 0, 0, 1);
