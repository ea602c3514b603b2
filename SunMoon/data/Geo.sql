-- The geographic database: continents, their countries (Laender, with the summer-time rules in
-- TDSTRule's words, '' where there is none) and their towns (Orte: latitude and longitude in
-- degrees, north and east positive, and the offset from UTC in hours).
CREATE TABLE continents (continent INTEGER PRIMARY KEY, designation TEXT, active_ TEXT, order_ INTEGER);
CREATE TABLE Laender (Land TEXT PRIMARY KEY, Designation TEXT, continent INTEGER, DSTStart TEXT, DSTEnd TEXT);
CREATE TABLE Orte (Ort TEXT, Land TEXT, latitude REAL, longitude REAL, UTCOffset REAL);

INSERT INTO continents VALUES (1, 'Europe', '*', 1);
INSERT INTO continents VALUES (2, 'North America', '*', 2);
INSERT INTO continents VALUES (3, 'South America', '*', 3);
INSERT INTO continents VALUES (4, 'Africa', '*', 4);
INSERT INTO continents VALUES (5, 'Asia', '*', 5);
INSERT INTO continents VALUES (6, 'Australia/Oceania', '*', 6);

INSERT INTO Laender VALUES ('DE', 'Germany', 1, 'last so before 31.03.', 'last so before 31.10.');
INSERT INTO Laender VALUES ('FR', 'France', 1, 'last so before 31.03.', 'last so before 31.10.');
INSERT INTO Laender VALUES ('US', 'USA', 2, 'first so after 08.03.', 'first so after 01.11.');
INSERT INTO Laender VALUES ('CA', 'Canada', 2, 'first so after 08.03.', 'first so after 01.11.');
INSERT INTO Laender VALUES ('BR', 'Brazil', 3, '', '');
INSERT INTO Laender VALUES ('AR', 'Argentina', 3, '', '');
INSERT INTO Laender VALUES ('ZA', 'South Africa', 4, '', '');
INSERT INTO Laender VALUES ('KE', 'Kenya', 4, '', '');
INSERT INTO Laender VALUES ('JP', 'Japan', 5, '', '');
INSERT INTO Laender VALUES ('IN', 'India', 5, '', '');
INSERT INTO Laender VALUES ('AU', 'Australia', 6, 'first so after 01.10.', 'first so after 01.04.');
INSERT INTO Laender VALUES ('NZ', 'New Zealand', 6, 'last so before 30.09.', 'first so after 01.04.');

INSERT INTO Orte VALUES ('Berlin', 'DE', 52.520, 13.405, 1);
INSERT INTO Orte VALUES ('Munich', 'DE', 48.137, 11.575, 1);
INSERT INTO Orte VALUES ('Paris', 'FR', 48.857, 2.352, 1);
INSERT INTO Orte VALUES ('Lyon', 'FR', 45.764, 4.836, 1);
INSERT INTO Orte VALUES ('New York', 'US', 40.713, -74.006, -5);
INSERT INTO Orte VALUES ('Los Angeles', 'US', 34.052, -118.244, -8);
INSERT INTO Orte VALUES ('Toronto', 'CA', 43.653, -79.383, -5);
INSERT INTO Orte VALUES ('Vancouver', 'CA', 49.283, -123.121, -8);
INSERT INTO Orte VALUES ('Sao Paulo', 'BR', -23.551, -46.633, -3);
INSERT INTO Orte VALUES ('Rio de Janeiro', 'BR', -22.907, -43.173, -3);
INSERT INTO Orte VALUES ('Buenos Aires', 'AR', -34.604, -58.382, -3);
INSERT INTO Orte VALUES ('Cordoba', 'AR', -31.420, -64.188, -3);
INSERT INTO Orte VALUES ('Johannesburg', 'ZA', -26.204, 28.047, 2);
INSERT INTO Orte VALUES ('Cape Town', 'ZA', -33.925, 18.424, 2);
INSERT INTO Orte VALUES ('Nairobi', 'KE', -1.286, 36.817, 3);
INSERT INTO Orte VALUES ('Mombasa', 'KE', -4.043, 39.668, 3);
INSERT INTO Orte VALUES ('Tokyo', 'JP', 35.690, 139.692, 9);
INSERT INTO Orte VALUES ('Osaka', 'JP', 34.694, 135.502, 9);
INSERT INTO Orte VALUES ('New Delhi', 'IN', 28.614, 77.209, 5.5);
INSERT INTO Orte VALUES ('Mumbai', 'IN', 19.076, 72.878, 5.5);
INSERT INTO Orte VALUES ('Sydney', 'AU', -33.869, 151.209, 10);
INSERT INTO Orte VALUES ('Melbourne', 'AU', -37.814, 144.963, 10);
INSERT INTO Orte VALUES ('Auckland', 'NZ', -36.848, 174.763, 12);
INSERT INTO Orte VALUES ('Wellington', 'NZ', -41.286, 174.776, 12);
