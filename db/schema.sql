-- Tables of the models in the default database. Column names are the lower-case names the
-- models' EF mappings give; applying this file again changes nothing.
CREATE SCHEMA IF NOT EXISTS system;

CREATE TABLE IF NOT EXISTS system.bench_record (
    id bigserial PRIMARY KEY,
    tag text,
    seq bigint NOT NULL DEFAULT 0,
    payload text,
    touched integer NOT NULL DEFAULT 0,
    createdat timestamptz,
    updatedat timestamptz
);
CREATE UNIQUE INDEX IF NOT EXISTS ux_system_bench_record_tag_seq ON system.bench_record (tag, seq);

CREATE TABLE IF NOT EXISTS system.mail_log (
    id bigserial PRIMARY KEY,
    "to" text,
    subject text,
    status text,
    runid bigint,
    mailid text,
    error text,
    createdat timestamptz,
    sentat timestamptz
);

CREATE TABLE IF NOT EXISTS system.mail_template (
    id bigserial PRIMARY KEY,
    name text,
    description text,
    subject text,
    html text,
    text text,
    variables text,
    createdat timestamptz,
    updatedat timestamptz
);
CREATE UNIQUE INDEX IF NOT EXISTS ux_system_mail_template_name ON system.mail_template (name);

CREATE TABLE IF NOT EXISTS system.environment_value (
    id bigserial PRIMARY KEY,
    "group" text,
    name text,
    value text,
    createdat timestamptz,
    updatedat timestamptz
);

CREATE TABLE IF NOT EXISTS system.cmd_tester_case (
    id bigserial PRIMARY KEY,
    commandname text,
    name text,
    description text,
    front boolean NOT NULL DEFAULT false,
    "case" text
);
CREATE UNIQUE INDEX IF NOT EXISTS ux_system_cmd_tester_case_command_name ON system.cmd_tester_case (commandname, name);

CREATE TABLE IF NOT EXISTS obnenia_items (
    id bigserial PRIMARY KEY,
    name text,
    comment text,
    priority integer NOT NULL DEFAULT 0,
    createdat timestamptz
);
