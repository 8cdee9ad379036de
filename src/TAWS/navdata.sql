-- The nav database that navdata reaches through the ODBC DSN "navdata".
-- Make it with: sqlite3 navdata.db < navdata.sql
CREATE TABLE Airports (ID INTEGER PRIMARY KEY, ICAO TEXT, Latitude REAL, Longtitude REAL);
CREATE TABLE Runways (AirportID INTEGER, Length INTEGER);
-- The TEST page reads its rows in order as: cycle end date, cycle, cycle start date.
CREATE TABLE config (key TEXT, val TEXT);
