-- A small collector database to try the host on (sqlite3 collector.db < sample-collector.sql):
-- one two-hour session (UTC 08:00-10:00, local 10:00-12:00) with WiFi states, an access point
-- and an error, heartbeat samples and one process sample. Measurement times are local.
create table db_meta_data (session_id int, key text, value text);
create table input_libraries (ID_INPUT_LIBRARY int, SESSION_ID int, NAME text);
create table inputs (ID_INPUT int, ID_INPUT_LIBRARY int, SESSION_ID int, INPUT_DESCRIPTION text);
create table counters_ULL_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE int);
create table counters_STRING_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE text);
create table counters_DOUBLE_TIME_DATA (ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME datetime, PRIVATE_DATA text, VALUE float);

insert into db_meta_data values (1, 'OPEN_TIME_UTC', '2024-03-04 08:00:00'), (1, 'CLOSE_TIME_UTC', '2024-03-04 10:00:00'),
  (1, 'OPEN_TIME_LOCAL', '2024-03-04 10:00:00'), (1, 'CLOSE_TIME_LOCAL', '2024-03-04 12:00:00');
insert into input_libraries values (1, 1, 'WIFI'), (2, 1, 'HEART_BEAT'), (3, 1, 'PROCESS');
insert into inputs values
  (1, 1, 1, 'NET:WIFI:INTERFACE:STATE::'), (2, 1, 1, 'NET:WIFI:AP:CONNECTED\INTERFACE_NAME::'),
  (3, 1, 1, 'NET:WIFI:AP:CONNECTED\BSSID::'), (4, 1, 1, 'NET:WIFI:AP:CONNECTED\SECURITY::'),
  (5, 1, 1, 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:'), (6, 1, 1, 'NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::'),
  (7, 1, 1, 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::'), (8, 1, 1, 'NET:WIFI:AP:CONNECTED\LEVEL:%:'),
  (9, 1, 1, 'NET:WIFI:INTERFACE:ERROR::'),
  (10, 2, 1, 'HEART::BEAT:TASK::'), (11, 2, 1, 'HEART::BEAT:SERVICE::'),
  (12, 3, 1, 'OS::PROCESS:EXECNAME::'), (13, 3, 1, 'OS::PROCESS:FILENAME::'), (14, 3, 1, 'OS::PROCESS:VERSION::'),
  (15, 3, 1, 'OS::PROCESS:START_TIME::'), (16, 3, 1, 'OS::PROCESS:RUNNING_TIME:MS:'),
  (17, 3, 1, 'OS::PROCESS:USER:SECS:'), (18, 3, 1, 'OS::PROCESS:KERNEL:SECS:');
insert into counters_STRING_TIME_DATA values
  (1, 1, '2024-03-04 10:10:00.000', null, 'CONNECTED'), (1, 1, '2024-03-04 10:40:00.000', null, 'DISCONNECTED'),
  (2, 1, '2024-03-04 10:10:00.000', null, 'Wireless AX201'), (3, 1, '2024-03-04 10:10:00.000', null, 'aa:bb:cc:dd:ee:ff'),
  (9, 1, '2024-03-04 10:20:00.000', null, 'AUTH_TIMEOUT'),
  (12, 1, '2024-03-04 10:30:00.000', '1234', 'notepad.exe'), (13, 1, '2024-03-04 10:30:00.000', '1234', 'C:\Windows\notepad.exe'),
  (14, 1, '2024-03-04 10:30:00.000', '1234', '10.0.1');
insert into counters_ULL_TIME_DATA values
  (4, 1, '2024-03-04 10:10:00.000', null, 1), (5, 1, '2024-03-04 10:10:00.000', null, 866000),
  (6, 1, '2024-03-04 10:10:00.000', null, 4), (7, 1, '2024-03-04 10:10:00.000', null, 7), (8, 1, '2024-03-04 10:10:00.000', null, 80),
  (10, 1, '2024-03-04 10:00:05.000', null, 1), (10, 1, '2024-03-04 10:00:10.000', null, 1), (11, 1, '2024-03-04 10:00:05.000', null, 1),
  (15, 1, '2024-03-04 10:30:00.000', '1234', 1709541000), (16, 1, '2024-03-04 10:30:00.000', '1234', 60000);
insert into counters_DOUBLE_TIME_DATA values
  (17, 1, '2024-03-04 10:30:00.000', '1234', 1.5), (18, 1, '2024-03-04 10:30:00.000', '1234', 0.5);
