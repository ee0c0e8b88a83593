CREATE TABLE users (id serial PRIMARY KEY, name varchar(50) NOT NULL, age int);
INSERT INTO users (name, age) VALUES ('kim', 30), ('lee', 25), ('park', 41);

CREATE FUNCTION get_users(min_age int) RETURNS SETOF users LANGUAGE sql
AS 'SELECT * FROM users WHERE age >= min_age ORDER BY id';

CREATE PROCEDURE add_user(user_name varchar, user_age int, INOUT errflag int) LANGUAGE plpgsql
AS $$ BEGIN INSERT INTO users (name, age) VALUES (user_name, user_age); errflag := 0; END $$;

CREATE PROCEDURE add_user_noflag(user_name varchar) LANGUAGE sql
AS 'INSERT INTO users (name) VALUES (user_name)';
