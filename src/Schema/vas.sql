-- Schema VAS for PostgreSQL: the tables and the stored procedures that the gspg_* wrappers call.
SET client_min_messages = warning;
-- Each procedure is a function whose IN and OUT parameters follow the wrapper's binding order.
-- Errors go out through o_err_code and o_txt_err (processing errors) and through o_sql_err
-- (SQL errors).
DROP SCHEMA IF EXISTS vas CASCADE;
CREATE SCHEMA vas;

-- Database version, read by the server context (TestMinDbVersion).
CREATE TABLE vas.verze_db (major integer NOT NULL, minor integer NOT NULL);
INSERT INTO vas.verze_db VALUES (383, 0);

-- Database parameters (GetDatabaseParameter).
CREATE TABLE vas.parametry_db (nazev varchar(30) PRIMARY KEY, hodnota varchar(254));

-- External systems; aktivita 100 is active.
CREATE TABLE vas.intsext (
  ixs_ext varchar(12) PRIMARY KEY,
  aktivita smallint NOT NULL DEFAULT 100,
  nazev varchar(100));

-- Links between external and internal ids, per external system and segment.
CREATE TABLE vas.intvazba (
  ixs_ext varchar(12) NOT NULL REFERENCES vas.intsext,
  id_seg varchar(12) NOT NULL,
  id_ext varchar(200) NOT NULL,
  id_int varchar(254) NOT NULL,
  aktivita smallint NOT NULL DEFAULT 100,
  priz_log smallint NOT NULL DEFAULT 0,
  ixs_zmp varchar(12),
  log_por_cislo integer,
  zmeneno timestamp NOT NULL DEFAULT now(),
  PRIMARY KEY (ixs_ext, id_seg, id_ext));

-- External system of each session (SPG_INTINITVAL).
CREATE TABLE vas.intrelace (
  log_por_cislo integer PRIMARY KEY,
  ixs_ext varchar(12) NOT NULL,
  zahajeno timestamp NOT NULL DEFAULT now());

-- Requests and their ids (SPG_BUCGETREQID).
CREATE SEQUENCE vas.bucreq_seq;
CREATE TABLE vas.bucreq (
  req_id integer PRIMARY KEY,
  log_por_cislo integer,
  com_mode smallint,
  lic varchar(4), ico varchar(10), ucs varchar(10), uus varchar(10), zmenu_prov varchar(12),
  vytvoreno timestamp NOT NULL DEFAULT now());

CREATE FUNCTION vas.spg_intinitval(a_log_por_cislo integer, a_com_mode smallint, a_int_ixs_ext varchar,
  OUT o_err_code integer, OUT o_sql_err integer, OUT o_isam_err integer, OUT o_txt_err varchar, OUT o_lok_err varchar)
LANGUAGE plpgsql AS $$
BEGIN
  o_err_code := 0; o_sql_err := 0; o_isam_err := 0; o_txt_err := ''; o_lok_err := '';
  IF NOT EXISTS (SELECT 1 FROM vas.intsext WHERE ixs_ext = trim(a_int_ixs_ext)) THEN
    o_err_code := 100;
    o_txt_err := 'External system ' || coalesce(trim(a_int_ixs_ext), 'NULL') || ' is not registered.';
    RETURN;
  END IF;
  INSERT INTO vas.intrelace (log_por_cislo, ixs_ext) VALUES (a_log_por_cislo, trim(a_int_ixs_ext))
    ON CONFLICT (log_por_cislo) DO UPDATE SET ixs_ext = EXCLUDED.ixs_ext, zahajeno = now();
EXCEPTION WHEN OTHERS THEN
  o_sql_err := -1; o_txt_err := SQLERRM; o_lok_err := 'spg_intinitval';
END $$;

-- Lookup: the external id comes with a leading '#'. o_vysl 1 = found, 2 = no link stored,
-- 3 = faulty request.
CREATE FUNCTION vas.spg_intgetvazba3(a_log_por_cislo integer, a_com_mode smallint, a_id_seg varchar, a_id_ext varchar, a_ixs_ext varchar,
  OUT o_err_code integer, OUT o_sql_err integer, OUT o_isam_err integer, OUT o_txt_err varchar, OUT o_lok_err varchar,
  OUT o_id_int varchar, OUT o_vysl smallint)
LANGUAGE plpgsql AS $$
BEGIN
  o_err_code := 0; o_sql_err := 0; o_isam_err := 0; o_txt_err := ''; o_lok_err := ''; o_id_int := '';
  IF NOT EXISTS (SELECT 1 FROM vas.intsext WHERE ixs_ext = trim(a_ixs_ext)) THEN
    o_err_code := 100; o_vysl := 3;
    o_txt_err := 'External system ' || coalesce(trim(a_ixs_ext), 'NULL') || ' is not registered.';
    RETURN;
  END IF;
  IF a_id_ext IS NULL OR left(a_id_ext, 1) <> '#' OR length(a_id_ext) < 2 OR coalesce(trim(a_id_seg), '') = '' THEN
    o_vysl := 3;
    RETURN;
  END IF;
  SELECT id_int INTO o_id_int FROM vas.intvazba
    WHERE ixs_ext = trim(a_ixs_ext) AND id_seg = trim(a_id_seg) AND id_ext = substr(a_id_ext, 2);
  o_vysl := CASE WHEN FOUND THEN 1 ELSE 2 END;
  o_id_int := coalesce(o_id_int, '');
EXCEPTION WHEN OTHERS THEN
  o_sql_err := -1; o_txt_err := SQLERRM; o_lok_err := 'spg_intgetvazba3';
END $$;

CREATE FUNCTION vas.spg_intgetvazbal(a_log_por_cislo integer, a_com_mode smallint, a_id_seg varchar, a_id_ext varchar, a_ixs_ext varchar,
  OUT o_err_code integer, OUT o_sql_err integer, OUT o_isam_err integer, OUT o_txt_err varchar, OUT o_lok_err varchar,
  OUT o_id_int varchar, OUT o_vysl smallint)
LANGUAGE sql AS $$
  SELECT * FROM vas.spg_intgetvazba3(a_log_por_cislo, a_com_mode, a_id_seg, a_id_ext, a_ixs_ext)
$$;

-- Save: a_novy 10 inserts (an existing link is an error), a_prepis 10 updates (a missing link is
-- an error), both insert or update. o_vysledek 1 = saved.
CREATE FUNCTION vas.spg_intsavevazba3(a_log_por_cislo integer, a_com_mode smallint, a_id_seg varchar, a_id_ext varchar, a_id_int varchar,
  a_novy smallint, a_prepis smallint, a_aktivita smallint, a_priz_log smallint, a_ixs_ext varchar, a_ixs_zmp varchar,
  OUT o_err_code integer, OUT o_sql_err integer, OUT o_isam_err integer, OUT o_txt_err varchar, OUT o_lok_err varchar,
  OUT o_vysledek smallint)
LANGUAGE plpgsql AS $$
DECLARE
  v_existuje boolean;
BEGIN
  o_err_code := 0; o_sql_err := 0; o_isam_err := 0; o_txt_err := ''; o_lok_err := ''; o_vysledek := 0;
  IF NOT EXISTS (SELECT 1 FROM vas.intsext WHERE ixs_ext = trim(a_ixs_ext)) THEN
    o_err_code := 100;
    o_txt_err := 'External system ' || coalesce(trim(a_ixs_ext), 'NULL') || ' is not registered.';
    RETURN;
  END IF;
  v_existuje := EXISTS (SELECT 1 FROM vas.intvazba WHERE ixs_ext = trim(a_ixs_ext) AND id_seg = trim(a_id_seg) AND id_ext = a_id_ext);
  IF v_existuje AND a_prepis = 10 THEN
    UPDATE vas.intvazba SET id_int = a_id_int, aktivita = coalesce(a_aktivita, aktivita), priz_log = coalesce(a_priz_log, priz_log),
        ixs_zmp = a_ixs_zmp, log_por_cislo = a_log_por_cislo, zmeneno = now()
      WHERE ixs_ext = trim(a_ixs_ext) AND id_seg = trim(a_id_seg) AND id_ext = a_id_ext;
  ELSIF NOT v_existuje AND a_novy = 10 THEN
    INSERT INTO vas.intvazba (ixs_ext, id_seg, id_ext, id_int, aktivita, priz_log, ixs_zmp, log_por_cislo)
      VALUES (trim(a_ixs_ext), trim(a_id_seg), a_id_ext, a_id_int, coalesce(a_aktivita, 100), coalesce(a_priz_log, 0), a_ixs_zmp, a_log_por_cislo);
  ELSIF v_existuje THEN
    o_err_code := 101;
    o_txt_err := 'Link of ' || a_id_ext || ' in ' || trim(a_id_seg) || ' already exists.';
    RETURN;
  ELSE
    o_err_code := 102;
    o_txt_err := 'Link of ' || a_id_ext || ' in ' || trim(a_id_seg) || ' does not exist.';
    RETURN;
  END IF;
  o_vysledek := 1;
EXCEPTION WHEN OTHERS THEN
  o_sql_err := -1; o_txt_err := SQLERRM; o_lok_err := 'spg_intsavevazba3';
END $$;

CREATE FUNCTION vas.spg_intsavevazbal(a_log_por_cislo integer, a_com_mode smallint, a_id_seg varchar, a_id_ext varchar, a_id_int varchar,
  a_novy smallint, a_prepis smallint, a_ixs_ext varchar, a_ixs_zmp varchar,
  OUT o_err_code integer, OUT o_sql_err integer, OUT o_isam_err integer, OUT o_txt_err varchar, OUT o_lok_err varchar,
  OUT o_vysl smallint)
LANGUAGE sql AS $$
  SELECT * FROM vas.spg_intsavevazba3(a_log_por_cislo, a_com_mode, a_id_seg, a_id_ext, a_id_int, a_novy, a_prepis, NULL, NULL, a_ixs_ext, a_ixs_zmp)
$$;

-- A new request id; the request's values are recorded with it.
CREATE FUNCTION vas.spg_bucgetreqid(a_com_mode smallint, a_log_por_cislo integer, a_lic varchar, a_ico varchar, a_ucs varchar, a_uus varchar, a_zmenu_prov varchar,
  OUT o_err_code integer, OUT o_sql_err integer, OUT o_isam_err integer, OUT o_txt_err varchar, OUT o_lok_err varchar,
  OUT v_req_id integer)
LANGUAGE plpgsql AS $$
BEGIN
  o_err_code := 0; o_sql_err := 0; o_isam_err := 0; o_txt_err := ''; o_lok_err := '';
  v_req_id := nextval('vas.bucreq_seq');
  INSERT INTO vas.bucreq (req_id, log_por_cislo, com_mode, lic, ico, ucs, uus, zmenu_prov)
    VALUES (v_req_id, a_log_por_cislo, a_com_mode, a_lic, a_ico, a_ucs, a_uus, a_zmenu_prov);
EXCEPTION WHEN OTHERS THEN
  o_sql_err := -1; o_txt_err := SQLERRM; o_lok_err := 'spg_bucgetreqid';
END $$;
