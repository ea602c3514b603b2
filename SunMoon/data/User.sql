-- The user database: the country last chosen per continent, the town last chosen per country,
-- and the configuration (the chosen continent, country and town, and the first start's date).
CREATE TABLE LastCountry (continent TEXT, land TEXT);
CREATE TABLE LastOrt (land TEXT, ort TEXT);
CREATE TABLE config (continent TEXT, land TEXT, ort TEXT, firststart TEXT);
INSERT INTO config VALUES ('', '', '', date('now'));
