-- Stand-in database setup, run by psql as the postgres superuser with src/RPTMailer/schema.sql
-- after it: the login and database of operation's ConnectionString, and the Oracle functions that
-- Form1's query calls. Re-runnable.
SELECT 'CREATE ROLE tcigroup LOGIN' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'tcigroup')\gexec
ALTER ROLE tcigroup PASSWORD '<password>';
SELECT 'CREATE DATABASE tlog OWNER tcigroup' WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = 'tlog')\gexec
\c tlog
SET ROLE tcigroup;
SET client_min_messages = warning;
CREATE OR REPLACE FUNCTION nvl(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION trunc(timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE OR REPLACE FUNCTION to_date(date) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1';
