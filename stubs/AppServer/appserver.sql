-- Stand-in for the application server: the data it serves, loaded into SQLite at start.
create table usuarios (usuario text primary key, clave text, tipo text);
insert into usuarios values ('admin', 'admin123', 'A'), ('consulta', 'consulta123', 'C');

create table empresas (codigo text primary key, nombre text);
insert into empresas values ('01', 'Empresa principal'), ('02', 'Sucursal norte');

create table programas (codigo text primary key, path text);
insert into programas values ('NOM', 'programas/nomina.exe'), ('CON', 'programas/contabilidad.exe');

create table salidas (programa text, fecha text);

create table clientes (codigo integer primary key, nombre text, ciudad text);
insert into clientes values (1, 'Ana Gómez', 'Bogotá'), (2, 'Luis Pérez', 'Medellín'), (3, 'Marta Ruiz', 'Cali');
