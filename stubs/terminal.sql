-- The terminal's database (terminal.sdf) in its plainest form, for the stand-in terminal:
-- sqlite3 "device/Flash Disk/Telnelix_Soft/terminal.sdf" < stubs/terminal.sql
-- konfig holds one row that the driver reads by column index (see README.md).
create table konfig (
  k0 int, k1 int, k2 int, dopisz int, k4 int, k5 int, k6 int, k7 int,
  tylko_dodatnie int, k9 int, k10 int, k11 int, k12 int, k13 int, k14 int, k15 int,
  k16 int, k17 int, k18 int, k19 int, k20 int, k21 int, k22 int, k23 int,
  k24 int, k25 int, k26 int, k27 int, k28 int, k29 int, k30 int, k31 int,
  k32 int, k33 int, cena_w_kodach int, wszystkie_dok int, symbol_dok int, id_dok int, demo int, prefiks nvarchar(20),
  k40 int, dl_kodu int, k42 int, k43 int, k44 int, k45 int, sufiks nvarchar(20), nowe_produkty int
);
-- demo = 1: the DEMO version's limits stay in force.
insert into konfig values (0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, '', 0, 0, 0, 0, 0, 0, '', 0);

create table produkty (ean nvarchar(20) not null unique, nazwa nvarchar(40), cena1 numeric(10,2), cena2 numeric(10,2), id int);
create table wielo_kody (ean nvarchar(20), ean_dod nvarchar(20), unique (ean, ean_dod));
create table kody (kod nvarchar(20), ilosc numeric(10,3), cena numeric(10,2), id int);
create table dokumenty (id int primary key, data datetime, symbol nvarchar(20), ile_poz int);
create table poz_dok (id int, kod nvarchar(20), ilosc numeric(10,3), cena numeric(10,2), idx int);
insert into dokumenty values (1, null, 'dokument1', 0);
