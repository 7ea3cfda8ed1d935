-- A small collector database to try the host on (sqlite3 collector.db < sample-collector.sql):
-- one two-hour session (UTC 08:00-10:00, local 10:00-12:00) with rows for each task of the default
-- policy: WiFi, heartbeat, process, battery, PHAT, crash log, CSME, foreground window with user idle
-- time, mouse cursor, device use and 2-in-1 mode. Measurement times are local.
create table db_meta_data (session_id int, key text, value text);
create table input_libraries (ID_INPUT_LIBRARY int, SESSION_ID int, NAME text);
create table inputs (ID_INPUT int, ID_INPUT_LIBRARY int, SESSION_ID int, INPUT_DESCRIPTION text, INPUT_NAME text, GUID text);
create table counters_ULL_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE int);
create table counters_STRING_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE text);
create table counters_DOUBLE_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE float);

insert into db_meta_data values (1, 'OPEN_TIME_UTC', '2024-03-04 08:00:00'), (1, 'CLOSE_TIME_UTC', '2024-03-04 10:00:00'),
  (1, 'OPEN_TIME_LOCAL', '2024-03-04 10:00:00'), (1, 'CLOSE_TIME_LOCAL', '2024-03-04 12:00:00');
insert into input_libraries values (1, 1, 'WIFI'), (2, 1, 'HEART_BEAT'), (3, 1, 'PROCESS'), (4, 1, 'ACPI-BATTERY'),
  (5, 1, 'SYSTEMPOWERSTAT'), (6, 1, 'PHAT'), (7, 1, 'ICL'), (8, 1, 'VPRO'), (9, 1, 'FOREGROUND'), (10, 1, 'USER-IDLE'),
  (11, 1, 'MOUSE-CURSOR'), (12, 1, 'DEVINTERFACE');
insert into inputs (ID_INPUT, ID_INPUT_LIBRARY, SESSION_ID, INPUT_DESCRIPTION) values
  (1, 1, 1, 'NET:WIFI:INTERFACE:STATE::'), (2, 1, 1, 'NET:WIFI:AP:CONNECTED\INTERFACE_NAME::'),
  (3, 1, 1, 'NET:WIFI:AP:CONNECTED\BSSID::'), (4, 1, 1, 'NET:WIFI:AP:CONNECTED\SECURITY::'),
  (5, 1, 1, 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:'), (6, 1, 1, 'NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::'),
  (7, 1, 1, 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::'), (8, 1, 1, 'NET:WIFI:AP:CONNECTED\LEVEL:%:'),
  (9, 1, 1, 'NET:WIFI:INTERFACE:ERROR::'),
  (10, 2, 1, 'HEART::BEAT:TASK::'), (11, 2, 1, 'HEART::BEAT:SERVICE::'),
  (12, 3, 1, 'OS::PROCESS:EXECNAME::'), (13, 3, 1, 'OS::PROCESS:FILENAME::'), (14, 3, 1, 'OS::PROCESS:VERSION::'),
  (15, 3, 1, 'OS::PROCESS:START_TIME::'), (16, 3, 1, 'OS::PROCESS:RUNNING_TIME:MS:'),
  (17, 3, 1, 'OS::PROCESS:USER:SECS:'), (18, 3, 1, 'OS::PROCESS:KERNEL:SECS:'),
  (19, 4, 1, 'ACPI-BATTERY:::CHEMISTRY::'), (20, 4, 1, 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:'),
  (21, 4, 1, 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:'), (22, 4, 1, 'ACPI-BATTERY:::BATTERY_COUNT::'),
  (23, 4, 1, 'ACPI-BATTERY:::POWER_SOURCE::'), (24, 4, 1, 'ACPI-BATTERY:::REMAINING_CAPACITY:PERCENT:'),
  (25, 4, 1, 'ACPI-BATTERY:::REMAINING_TIME:SECS:'),
  (28, 6, 1, 'HW:FW:ACPI:PHAT_COLLTIMESTAMP::'), (29, 6, 1, 'HW:FW:ACPI:PHAT_BOOTTIMESTAMP::'),
  (30, 6, 1, 'HW:FW:ACPI:PHAT_HASH::'), (31, 6, 1, 'HW:FW:ACPI:PHAT_FILENAME::'),
  (32, 7, 1, 'ICL:::CONSOLE_OUTPUT::'),
  (33, 8, 1, 'FW:VPRO:ME:FWSTS1::'), (34, 8, 1, 'FW:VPRO:ME:FWSTS2::'), (35, 8, 1, 'FW:VPRO:ME:FWSTS3::'),
  (36, 8, 1, 'FW:VPRO:ME:FWSTS4::'), (37, 8, 1, 'FW:VPRO:ME:FWSTS5::'), (38, 8, 1, 'FW:VPRO:ME:FWSTS6::'),
  (39, 8, 1, 'FW:VPRO:ME:SVN::'), (40, 8, 1, 'FW:VPRO:ME:VERSION::'),
  (45, 9, 1, 'OS::FOREGROUND:EXECNAME::'), (46, 9, 1, 'OS::FOREGROUND:PID::'),
  (47, 9, 1, 'OS::FOREGROUND:WINDOW_WIDTH:PIXELS:'), (48, 9, 1, 'OS::FOREGROUND:WINDOW_HEIGHT:PIXELS:'),
  (49, 9, 1, 'OS::FOREGROUND:DESKTOP_SURFACE:PIXELS:'), (50, 9, 1, 'OS::FOREGROUND:DISPLAY_SIZE:PIXELS:'),
  (51, 10, 1, 'OS::USER:IDLE_TIME:MS:'), (52, 11, 1, 'OS:::MOUSE_CURSOR_STATE::'),
  (53, 12, 1, 'DEVINTERFACE:::DEV_GUID::'), (54, 12, 1, 'DEVINTERFACE:::DEVICE_HW_NAME::'),
  (55, 12, 1, 'DEVINTERFACE:::DEVICE_FRIENDLY_NAME::'), (56, 12, 1, 'DEVINTERFACE:::STATUS::'),
  (57, 12, 1, 'DEVINTERFACE:::2_IN_1_STATE::');
insert into inputs values (26, 5, 1, 'OS:::SSTATE_DOWN::', 'SYSTEMPOWERSTAT(0)', null), (27, 5, 1, 'OS:::SSTATE_UP::', 'SYSTEMPOWERSTAT(1)', null);
insert into counters_STRING_TIME_DATA values
  (1, 1, '2024-03-04 10:10:00.000', null, 'CONNECTED'), (1, 1, '2024-03-04 10:40:00.000', null, 'DISCONNECTED'),
  (2, 1, '2024-03-04 10:10:00.000', null, 'Wireless AX201'), (3, 1, '2024-03-04 10:10:00.000', null, 'aa:bb:cc:dd:ee:ff'),
  (9, 1, '2024-03-04 10:20:00.000', null, 'AUTH_TIMEOUT'),
  (12, 1, '2024-03-04 10:30:00.000', '1234', 'notepad.exe'), (13, 1, '2024-03-04 10:30:00.000', '1234', 'C:\Windows\notepad.exe'),
  (14, 1, '2024-03-04 10:30:00.000', '1234', '10.0.1'),
  (19, 1, '2024-03-04 10:05:00.000', '0', 'LION'),
  (30, 1, '2024-03-04 10:01:00.000', null, '11bb'), (31, 1, '2024-03-04 10:01:00.000', null, 'phat_new.bin'),
  (32, 1, '2024-03-04 10:05:00.000', '0', 'OEM12.INF' || char(13, 10) || 'Crashlog found' || char(13, 10)),
  (40, 1, '2024-03-04 10:02:00.000', null, '16.1.25.2124'),
  (45, 1, '2024-03-04 10:10:00.000', null, 'a.exe'), (45, 1, '2024-03-04 10:50:09.000', null, 'editor.exe'),
  (52, 1, '2024-03-04 10:50:00.000', null, 'Busy'), (52, 1, '2024-03-04 10:50:10.000', null, 'Normal'),
  (53, 1, '2024-03-04 10:45:00.000', '1', '{378de44c-56ef-11d1-bc8c-00a0c91405dd}'),
  (54, 1, '2024-03-04 10:45:00.000', '1', 'HID\VID_046D&PID_C077'), (55, 1, '2024-03-04 10:45:00.000', '1', 'USB Mouse'),
  (53, 1, '2024-03-04 10:55:00.000', '1', '{378de44c-56ef-11d1-bc8c-00a0c91405dd}'),
  (54, 1, '2024-03-04 10:55:00.000', '1', 'HID\VID_046D&PID_C077'), (55, 1, '2024-03-04 10:55:00.000', '1', 'USB Mouse');
insert into counters_ULL_TIME_DATA values
  (4, 1, '2024-03-04 10:10:00.000', null, 1), (5, 1, '2024-03-04 10:10:00.000', null, 866000),
  (6, 1, '2024-03-04 10:10:00.000', null, 4), (7, 1, '2024-03-04 10:10:00.000', null, 7), (8, 1, '2024-03-04 10:10:00.000', null, 80),
  (10, 1, '2024-03-04 10:00:05.000', null, 1), (10, 1, '2024-03-04 10:00:10.000', null, 1), (11, 1, '2024-03-04 10:00:05.000', null, 1),
  (15, 1, '2024-03-04 10:30:00.000', '1234', 1709541000), (16, 1, '2024-03-04 10:30:00.000', '1234', 60000),
  (20, 1, '2024-03-04 10:05:00.000', '0', 50000), (21, 1, '2024-03-04 10:05:00.000', '0', 45000), (22, 1, '2024-03-04 10:05:00.000', '0', 1),
  (23, 1, '2024-03-04 10:10:00.000', null, 0), (24, 1, '2024-03-04 10:10:00.000', null, 80), (25, 1, '2024-03-04 10:10:00.000', null, 7200),
  (26, 1, '2024-03-04 10:20:00.000', null, 1), (27, 1, '2024-03-04 10:30:00.000', null, 1),
  (23, 1, '2024-03-04 10:40:00.000', null, 1), (24, 1, '2024-03-04 10:40:00.000', null, 85), (25, 1, '2024-03-04 10:40:00.000', null, 4294967295),
  (28, 1, '2024-03-04 10:01:00.000', null, 1709546460), (29, 1, '2024-03-04 10:01:00.000', null, 1709546400),
  (33, 1, '2024-03-04 10:02:00.000', null, 2415919685), (34, 1, '2024-03-04 10:02:00.000', null, 1611137092),
  (35, 1, '2024-03-04 10:02:00.000', null, 32), (36, 1, '2024-03-04 10:02:00.000', null, 0),
  (37, 1, '2024-03-04 10:02:00.000', null, 5), (38, 1, '2024-03-04 10:02:00.000', null, 1476395008),
  (39, 1, '2024-03-04 10:02:00.000', null, 3),
  (46, 1, '2024-03-04 10:10:00.000', null, 11), (47, 1, '2024-03-04 10:10:00.000', null, 5), (48, 1, '2024-03-04 10:10:00.000', null, 10),
  (49, 1, '2024-03-04 10:10:00.000', null, 100), (50, 1, '2024-03-04 10:10:00.000', null, 100),
  (46, 1, '2024-03-04 10:50:09.000', null, 4321), (47, 1, '2024-03-04 10:50:09.000', null, 5), (48, 1, '2024-03-04 10:50:09.000', null, 10),
  (49, 1, '2024-03-04 10:50:09.000', null, 100), (50, 1, '2024-03-04 10:50:09.000', null, 100),
  (51, 1, '2024-03-04 10:13:00.000', null, 60000),
  (56, 1, '2024-03-04 10:45:00.000', '1', 1), (56, 1, '2024-03-04 10:55:00.000', '1', 2),
  (57, 1, '2024-03-04 10:05:00.000', null, 2);
insert into counters_DOUBLE_TIME_DATA values
  (17, 1, '2024-03-04 10:30:00.000', '1234', 1.5), (18, 1, '2024-03-04 10:30:00.000', '1234', 0.5);
