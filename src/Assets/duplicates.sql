-- Places removed from the region databases as duplicates: model_id and guid of the removed place,
-- duplicate_of_id the model_id of the place that stays (region_north_america place 101).
PRAGMA journal_mode=DELETE;
BEGIN;
CREATE TABLE place_duplicates (id integer primary key, model_id integer, guid varchar(36), duplicate_of_id integer);
INSERT INTO place_duplicates VALUES
 (105, 105, 'a0000000-0000-4000-8000-000000000105', 101);
COMMIT;
