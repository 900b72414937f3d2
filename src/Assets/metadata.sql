-- Reference metadata: regions, countries, place categories and their property definitions.
-- Ids equal model_ids. Join tables link local ids; their row order is the order of wizard steps.
PRAGMA journal_mode=DELETE;
BEGIN;
CREATE TABLE regions (id integer primary key, model_id integer, identifier varchar, name varchar);
INSERT INTO regions VALUES
 (1, 1, 'north_america', 'North America'),
 (2, 2, 'europe', 'Europe');

CREATE TABLE countries (id integer primary key, model_id integer, code varchar, name varchar, region_server_id integer);
INSERT INTO countries VALUES
 (1, 1, 'MEX', 'Mexico', 1),
 (2, 2, 'USA', 'United States', 1),
 (3, 3, 'CAN', 'Canada', 1),
 (4, 4, 'ESP', 'Spain', 2),
 (5, 5, 'FRA', 'France', 2);

CREATE TABLE place_categories (id integer primary key, model_id integer, identifier varchar, name varchar,
 description varchar, places_count integer, icon varchar, sort_order integer, add_warning varchar);
INSERT INTO place_categories VALUES
 (1, 1, 'campground', 'Campground', 'A site with pitches for tents and vehicles.', 3, 'campground', 1, NULL),
 (2, 2, 'wild_camping', 'Wild Camping', 'A free spot to stay the night outside a campground.', 1, 'wild_camping', 2,
  'Only add wild camping spots where you have stayed yourself and where staying is allowed.'),
 (3, 3, 'other', 'Other', 'Any other place useful to travellers.', 1, 'other', 3, NULL);

CREATE TABLE property_defs (id integer primary key, model_id integer, identifier varchar, name varchar,
 description varchar, type varchar, default_value_json varchar, placeholder varchar, input varchar,
 prop_type varchar, required integer, localize integer);
INSERT INTO property_defs VALUES
 (1, 1, 'name', 'Name', 'The name of the place.', 'string', 'null', 'Name of the place', 'textfield', 'string', 1, 0),
 (2, 2, 'description', 'Description', 'What a traveller should know about the place.', 'string', 'null', 'Describe the place', 'textarea', 'string', 1, 0),
 (3, 3, 'country', 'Country', 'The country the place is in.', 'string', 'null', NULL, 'list', 'country', 1, 0),
 (4, 4, 'date_verified', 'Date Verified', 'When the place was last visited.', 'date', 'null', NULL, 'date', 'date', 0, 0),
 (5, 5, 'source_url', 'Website', 'The place''s own website.', 'string', 'null', 'www.example.com', 'textfield', 'string', 0, 0),
 (6, 6, 'open_for_business', 'Open for Business', 'Whether the place is still open.', 'string', '"open_yes"', NULL, 'list', 'string', 1, 1),
 (7, 7, 'showers', 'Showers', 'Whether there are showers.', 'string', '"unknown"', NULL, 'list', 'string', 0, 1),
 (8, 8, 'wifi', 'Wi-Fi', 'Whether there is Wi-Fi.', 'string', '"unknown"', NULL, 'list', 'string', 0, 1);

CREATE TABLE property_def_options (id integer primary key, model_id integer, identifier varchar, name varchar,
 description varchar, hidden integer, specificity integer, SortOrder integer);
INSERT INTO property_def_options VALUES
 (1, 1, 'unknown', 'Unknown', 'Nobody has reported this yet.', 0, 0, 9),
 (2, 2, 'open_yes', 'Open', 'The place is open for business.', 0, 1, 1),
 (3, 3, 'open_no', 'Closed', 'The place has closed.', 0, 1, 2),
 (4, 4, 'showers_yes', 'Showers', 'There are showers.', 0, 1, 1),
 (5, 5, 'showers_hot', 'Hot', 'There are hot showers.', 0, 2, 2),
 (6, 6, 'showers_cold', 'Cold only', 'The showers have cold water only.', 0, 2, 3),
 (7, 7, 'showers_no', 'No showers', 'There are no showers.', 0, 2, 4),
 (8, 8, 'wifi_yes', 'Wi-Fi', 'There is Wi-Fi.', 0, 1, 1),
 (9, 9, 'wifi_no', 'No Wi-Fi', 'There is no Wi-Fi.', 0, 1, 2);

CREATE TABLE place_categories_property_defs (place_category_id integer, property_def_id integer);
INSERT INTO place_categories_property_defs VALUES
 (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (1, 6), (1, 7), (1, 8),
 (2, 1), (2, 2), (2, 3), (2, 4), (2, 6), (2, 7),
 (3, 1), (3, 2), (3, 3), (3, 4), (3, 5), (3, 6), (3, 8);

CREATE TABLE property_def_options_defs (property_def_option_id integer, property_def_id integer);
INSERT INTO property_def_options_defs VALUES
 (2, 6), (3, 6),
 (1, 7), (4, 7), (5, 7), (6, 7), (7, 7),
 (1, 8), (8, 8), (9, 8);
COMMIT;
