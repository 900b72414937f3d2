-- Blogs of the contributors of server places and check-ins (places.blog_server_id, check_ins.blog_server_id).
PRAGMA journal_mode=DELETE;
BEGIN;
CREATE TABLE blogs (id integer primary key, model_id integer, name varchar, url varchar, description varchar);
INSERT INTO blogs VALUES
 (1, 1, 'Slow Road Travels', 'https://slowroad.example', 'Two years overland through the Americas.'),
 (2, 2, 'Two Wheels South', 'twowheels.example', 'Cycling from Alaska to Patagonia.');
COMMIT;
