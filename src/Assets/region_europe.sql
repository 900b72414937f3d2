-- Places of the region europe (Madrid) and their server check-ins.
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
 (201, 201, 'a0000000-0000-4000-8000-000000000201', 'Retiro Campground', 0,
  'Campground on the edge of the city with a bus stop at the gate and clean showers.',
  '2023-06-01T12:00:00', 4, 1, 1, 1, 40.4153, -3.6845, 650, 10, 10, 1,
  CAST('{"source_url":"https://retirocamp.example","open_for_business":"open_yes","showers":"showers_yes","wifi":"wifi_yes"}' AS BLOB), 1, NULL);

CREATE TABLE check_ins (id integer primary key, model_id integer, guid varchar(36), place_id integer,
 place_server_id integer, blog_server_id integer, comment varchar, visited datetime);
INSERT INTO check_ins VALUES
 (4, 4, 'c0000000-0000-4000-8000-000000000004', 201, 201, 1,
  'Easy base for visiting the city; the bus into the centre takes twenty minutes.', '2023-06-01T12:00:00');
COMMIT;
