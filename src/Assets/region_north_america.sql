-- Places of the region north_america (Mexico City) and their server check-ins.
-- Place 105 was merged into 101: it is not here but in duplicates.sql. Place 103 is closed.
PRAGMA journal_mode=DELETE;
BEGIN;
CREATE TABLE places (id integer primary key, model_id integer, guid varchar(36), name varchar, deleted integer,
 description varchar, date_verified datetime, country_server_id integer, blog_server_id integer,
 photo_count integer, place_category_server_id integer, latitude float, longitude float, altitude float,
 horizontal_accuracy float, vertical_accuracy float, revision integer, properties_blob blob,
 visitors_count integer, visitors_blob blob);
CREATE INDEX places_guid ON places (guid);
CREATE INDEX places_model_id ON places (model_id);
INSERT INTO places VALUES
 (101, 101, 'a0000000-0000-4000-8000-000000000101', 'Bosque Camp', 0,
  'Shady campground in a park west of the old centre, with hot showers and Wi-Fi at the office.',
  '2023-08-02T18:30:00', 1, 1, 2, 1, 19.426, -99.14, 2240, 10, 10, 3,
  CAST('{"source_url":"www.bosquecamp.example","open_for_business":"open_yes","showers":"showers_hot","wifi":"wifi_yes"}' AS BLOB), 2, NULL),
 (102, 102, 'a0000000-0000-4000-8000-000000000102', 'Casa Verde Hostel Garden', 0,
  'Hostel with a walled garden where travellers with vans can park and sleep for a small fee.',
  '2022-11-20T09:15:00', 1, 2, 0, 3, 19.438, -99.127, 2240, 10, 10, 1,
  CAST('{"source_url":"","open_for_business":"open_yes","wifi":"wifi_no"}' AS BLOB), 1, NULL),
 (103, 103, 'a0000000-0000-4000-8000-000000000103', 'Old Market Camp', 0,
  'Small campground behind the old market hall; it closed when the market was rebuilt.',
  '2021-03-10T12:00:00', 1, 1, 0, 1, 19.415, -99.15, 2238, 15, 15, 2,
  CAST('{"source_url":"","open_for_business":"open_no","showers":"showers_cold","wifi":"unknown"}' AS BLOB), 0, NULL),
 (104, 104, 'a0000000-0000-4000-8000-000000000104', 'Lakeside Lot', 0,
  'Quiet gravel lot next to the lake in the park, tolerated for one night, with no facilities.',
  '2023-01-05T08:00:00', 1, 2, 1, 2, 19.45, -99.11, 2236, 20, 20, 1,
  CAST('{"open_for_business":"open_yes","showers":"showers_no"}' AS BLOB), 0, NULL);

CREATE TABLE check_ins (id integer primary key, model_id integer, guid varchar(36), place_id integer,
 place_server_id integer, blog_server_id integer, comment varchar, visited datetime);
INSERT INTO check_ins VALUES
 (1, 1, 'c0000000-0000-4000-8000-000000000001', 101, 101, 1,
  'Shady pitches under old trees, hot showers all day and a fast connection by the office.', '2023-05-14T10:00:00'),
 (2, 2, 'c0000000-0000-4000-8000-000000000002', 101, 101, 2,
  'Friendly hosts and a quiet night; we stayed three nights and would come back again.', '2023-08-02T18:30:00'),
 (3, 3, 'c0000000-0000-4000-8000-000000000003', 102, 102, 2,
  'Safe garden for the van, but the Wi-Fi does not reach it and the gate closes at ten.', '2022-11-20T09:15:00');
COMMIT;
