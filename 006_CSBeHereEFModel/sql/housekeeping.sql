-- Housekeeping (job D3): who changed a vacation, vacation notifications, the handover history of keys,
-- clean-ups of old data, the import of holidays and free days, external person ids. Run after
-- schema.sql and procedures.sql.

-- The person making the changes, as setupcontext_person left him for the session; null for the
-- system itself or an unknown one.
CREATE FUNCTION dbo.contextpersonid() RETURNS integer AS $$
    SELECT CASE WHEN s ~ '^[0-9]+$' THEN s::integer END
    FROM (SELECT current_setting('csbehere.personid', true) AS s) c
$$ LANGUAGE sql STABLE;

-- A vacation records who created it and who last changed its dates, activity or note, and when; a
-- removed one is kept in deletedvacations with who removed it. A new vacation that waits for an
-- authorization waits for its notification too.
CREATE FUNCTION dbo.vacations_changing() RETURNS trigger AS $$
BEGIN
    IF TG_OP = 'DELETE' THEN
        INSERT INTO dbo.deletedvacations (vacationid, persondutyid, activityid, datefrom, timefrom, dateto, timeto, note, presauthid, deletedby)
        VALUES (OLD.vacationid, OLD.persondutyid, OLD.activityid, OLD.datefrom, OLD.timefrom, OLD.dateto, OLD.timeto, OLD.note,
                OLD.presauthid, dbo.contextpersonid());
        RETURN OLD;
    END IF;
    IF TG_OP = 'INSERT' THEN
        NEW.createdby := coalesce(NEW.createdby, dbo.contextpersonid());
    ELSIF (NEW.persondutyid, NEW.activityid, NEW.datefrom, NEW.timefrom, NEW.dateto, NEW.timeto, NEW.note)
          IS NOT DISTINCT FROM (OLD.persondutyid, OLD.activityid, OLD.datefrom, OLD.timefrom, OLD.dateto, OLD.timeto, OLD.note) THEN
        RETURN NEW;
    END IF;
    NEW.lastchangedby := dbo.contextpersonid();
    NEW.lastchangedatat := LOCALTIMESTAMP;
    RETURN NEW;
END $$ LANGUAGE plpgsql;

CREATE TRIGGER vacations_changing BEFORE INSERT OR UPDATE OR DELETE ON dbo.vacations
FOR EACH ROW EXECUTE FUNCTION dbo.vacations_changing();

CREATE FUNCTION dbo.vacations_added() RETURNS trigger AS $$
BEGIN
    INSERT INTO dbo.vacationnotifications (vacationid) VALUES (NEW.vacationid);
    RETURN NULL;
END $$ LANGUAGE plpgsql;

CREATE TRIGGER vacations_added AFTER INSERT ON dbo.vacations
FOR EACH ROW WHEN (NEW.presauthid IS NULL) EXECUTE FUNCTION dbo.vacations_added();

-- A key given to a person, or taken from him (to nobody), goes into its handover history.
CREATE FUNCTION dbo.personkeys_handedover() RETURNS trigger AS $$
BEGIN
    INSERT INTO dbo.personkeyassignmenthistories (personkeyid, personid, assignmentdate)
    VALUES (NEW.personkeyid, NEW.personid, LOCALTIMESTAMP);
    RETURN NULL;
END $$ LANGUAGE plpgsql;

CREATE TRIGGER personkeys_given AFTER INSERT ON dbo.personkeys
FOR EACH ROW WHEN (NEW.personid IS NOT NULL) EXECUTE FUNCTION dbo.personkeys_handedover();

CREATE TRIGGER personkeys_handedover AFTER UPDATE OF personid ON dbo.personkeys
FOR EACH ROW WHEN (NEW.personid IS DISTINCT FROM OLD.personid) EXECUTE FUNCTION dbo.personkeys_handedover();

-- The next vacation whose notification is due (null when none): one not notified yet whose
-- notification was not started, or was started over an hour ago and never committed.
CREATE FUNCTION dbo.startvacationnotification(OUT vacationid integer) AS $$
    UPDATE dbo.vacationnotifications n SET startedat = LOCALTIMESTAMP
    WHERE n.vacationid = (
        SELECT q.vacationid FROM dbo.vacationnotifications q
        WHERE q.finishedat IS NULL AND (q.startedat IS NULL OR q.startedat < LOCALTIMESTAMP - interval '1 hour')
        ORDER BY q.vacationid
        LIMIT 1
        FOR UPDATE SKIP LOCKED)
    RETURNING n.vacationid;
$$ LANGUAGE sql;

-- The vacation's notification is done: 1 sent, 2 not needed (authorized meanwhile), 3 nobody to
-- send it to.
CREATE FUNCTION dbo.commitvacationnotification(vacationid integer, result smallint) RETURNS void AS $$
    UPDATE dbo.vacationnotifications n SET finishedat = LOCALTIMESTAMP, result = $2 WHERE n.vacationid = $1;
$$ LANGUAGE sql;

CREATE FUNCTION dbo.commitvacationnotification_finished(vacationid integer) RETURNS void AS $$
    SELECT dbo.commitvacationnotification($1, 1::smallint);
$$ LANGUAGE sql;

CREATE FUNCTION dbo.commitvacationnotification_alreadyauthorized(vacationid integer) RETURNS void AS $$
    SELECT dbo.commitvacationnotification($1, 2::smallint);
$$ LANGUAGE sql;

CREATE FUNCTION dbo.commitvacationnotification_notfound(vacationid integer) RETURNS void AS $$
    SELECT dbo.commitvacationnotification($1, 3::smallint);
$$ LANGUAGE sql;

-- Removes (as the system) the vacations that ended without ever being authorized, except those
-- lying in a keep interval of a role of their person (role_keepvacationintervals).
CREATE FUNCTION dbo.deleteunauthorizedvacations() RETURNS void AS $$
BEGIN
    PERFORM set_config('csbehere.personid', '', true);
    WITH stale AS (
        SELECT v.vacationid
        FROM dbo.vacations v
        JOIN dbo.personduties pd ON pd.persondutyid = v.persondutyid
        WHERE v.presauthid IS NULL
          AND v.dateto + interval '1 day' * v.timeto::float8 <= LOCALTIMESTAMP
          AND NOT EXISTS (
              SELECT 1
              FROM dbo.person_allroles par
              JOIN dbo.role_keepvacationintervals k ON k.roleid = par.roleid
              WHERE par.personid = pd.personid AND k.keepvacationsfrom <= v.dateto AND v.datefrom <= k.keepvacationsto)),
    mails AS (
        DELETE FROM dbo.personmaillog_blockpresence l USING stale s WHERE l.vacationid = s.vacationid)
    DELETE FROM dbo.vacations v USING stale s WHERE v.vacationid = s.vacationid;
END $$ LANGUAGE plpgsql;

-- Removes the controller communication log older than 30 days.
CREATE FUNCTION dbo.deleteoldudpdata() RETURNS void AS $$
    DELETE FROM dbo.udpdata_received WHERE dt < LOCALTIMESTAMP - interval '30 days';
    DELETE FROM dbo.udpdata_sent WHERE dt < LOCALTIMESTAMP - interval '30 days';
$$ LANGUAGE sql;

-- Removes the runs of scheduled jobs that finished more than daycount days ago, with the exceptions
-- they logged, and returns how many runs went.
CREATE FUNCTION dbo.deletejobhistory(daycount integer, OUT delcnt integer) AS $$
    WITH runs AS (
        DELETE FROM dbo.executioninfoes e WHERE e.finish < LOCALTIMESTAMP - interval '1 day' * $1
        RETURNING e.exceptionlogid),
    inner_logs AS (
        DELETE FROM dbo.innerexceptionlogs i USING runs r WHERE i.exceptionlogid = r.exceptionlogid),
    logs AS (
        DELETE FROM dbo.exceptionlogs x USING runs r WHERE x.id = r.exceptionlogid)
    SELECT count(*)::integer FROM runs;
$$ LANGUAGE sql;

-- The external id becomes the main one of its person in its numbering set.
CREATE FUNCTION dbo.commitpersidchange(persidid integer) RETURNS void AS $$
    UPDATE dbo.persids p SET ismain = (p.persidid = $1)
    FROM dbo.persids c
    WHERE c.persidid = $1 AND p.personid = c.personid AND p.persidsetid = c.persidsetid;
$$ LANGUAGE sql;

-- Takes over the holidays staged in externalholidays (whole days, under the first activity offered
-- for holidays): the imported holidays are updated, new ones added where the day has no holiday
-- yet, and imported ones of this year on that the import no longer has removed.
CREATE FUNCTION dbo.importexternalholidays() RETURNS void AS $$
DECLARE
    holidayactivityid integer;
BEGIN
    UPDATE dbo.holidays h SET dt = e.dt, name = e.name
    FROM dbo.externalholidays e
    WHERE h.externalid = e.id;
    DELETE FROM dbo.holidays h
    WHERE h.externalid IS NOT NULL AND h.dt >= date_trunc('year', LOCALTIMESTAMP)
      AND NOT EXISTS (SELECT 1 FROM dbo.externalholidays e WHERE e.id = h.externalid);
    SELECT a.activityid INTO holidayactivityid FROM dbo.activities a WHERE a.holidays1 ORDER BY a.normalordering, a.activityid LIMIT 1;
    IF holidayactivityid IS NULL AND EXISTS (
        SELECT 1 FROM dbo.externalholidays e
        WHERE NOT EXISTS (SELECT 1 FROM dbo.holidays h WHERE h.externalid = e.id OR date_trunc('day', h.dt) = date_trunc('day', e.dt))) THEN
        RAISE EXCEPTION 'Žádná činnost není určena pro svátky.';
    END IF;
    INSERT INTO dbo.holidays (dt, name, timefrom, timeto, activityid, externalid)
    SELECT e.dt, e.name, 0, 1, holidayactivityid, e.id
    FROM dbo.externalholidays e
    WHERE NOT EXISTS (SELECT 1 FROM dbo.holidays h WHERE h.externalid = e.id OR date_trunc('day', h.dt) = date_trunc('day', e.dt));
END $$ LANGUAGE plpgsql;

-- Takes over the free-day blocks staged in externalfreedayblocks: the imported blocks are updated,
-- new ones added, and imported ones not ended before this year that the import no longer has
-- removed.
CREATE FUNCTION dbo.importexternalfreedayblocks() RETURNS void AS $$
    UPDATE dbo.freedayblocks b SET freeblockcatid = e.freeblockcatid, fromdate = e.fromdate, todate = e.todate, name = e.name
    FROM dbo.externalfreedayblocks e
    WHERE b.externalid = e.id;
    DELETE FROM dbo.freedayblocks b
    WHERE b.externalid IS NOT NULL AND b.todate >= date_trunc('year', LOCALTIMESTAMP)
      AND NOT EXISTS (SELECT 1 FROM dbo.externalfreedayblocks e WHERE e.id = b.externalid);
    INSERT INTO dbo.freedayblocks (freeblockcatid, fromdate, todate, name, externalid)
    SELECT e.freeblockcatid, e.fromdate, e.todate, e.name, e.id
    FROM dbo.externalfreedayblocks e
    WHERE NOT EXISTS (SELECT 1 FROM dbo.freedayblocks b WHERE b.externalid = e.id);
$$ LANGUAGE sql;
