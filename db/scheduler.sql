-- The scheduler's tables in the scheduler database, as the SchedulerJob, SchedulerRun and
-- SchedulerAttempt models read them; applying this file again changes nothing.
CREATE TABLE IF NOT EXISTS crud_job (
    id bigserial PRIMARY KEY,
    name text,
    kind text,
    process text,
    initial_data jsonb,
    cron text,
    time_zone text,
    run_at timestamptz,
    retry_attempts integer NOT NULL DEFAULT 0,
    retry_delay interval NOT NULL DEFAULT '0',
    retry_backoff numeric NOT NULL DEFAULT 0,
    misfire text,
    enabled boolean NOT NULL DEFAULT false,
    created_by text,
    created_at timestamptz NOT NULL DEFAULT now(),
    next_run_at timestamptz,
    last_status text,
    last_run_at timestamptz
);

CREATE TABLE IF NOT EXISTS crud_run (
    id bigserial PRIMARY KEY,
    job_id bigint NOT NULL,
    scheduled_at timestamptz NOT NULL,
    started_at timestamptz,
    finished_at timestamptz,
    status text NOT NULL,
    attempts integer NOT NULL DEFAULT 0,
    last_error jsonb,
    result jsonb,
    reason text
);

CREATE TABLE IF NOT EXISTS crud_attempt (
    id bigserial PRIMARY KEY,
    run_id bigint NOT NULL,
    number integer NOT NULL,
    process_id bigint,
    started_at timestamptz NOT NULL,
    finished_at timestamptz,
    status text NOT NULL,
    error jsonb
);
