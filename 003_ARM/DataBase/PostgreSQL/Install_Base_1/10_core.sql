-- The database of the suite. BaseUpdate replaces the quoted name by the one entered in its window.
CREATE DATABASE "RalroLor" WITH ENCODING 'UTF8' TEMPLATE template0;
