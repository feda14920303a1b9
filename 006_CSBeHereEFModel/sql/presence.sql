-- Presence data (job D2): the functions the presence computation reads (passes, shifts, block
-- presences, funds, vacation lengths) and the procedures that change passes and authorize the
-- changes. Run after schema.sql and procedures.sql.

-- Every shift of every week schedule on the days from "from" to before "to", with its day and its
-- standard start, the same as computeshiftinstances (procedures.sql) gives them: a shift of the
-- day's weekday starts between minfromtime and maxfromtime (standardly at standardfromtime) and ends
-- between mintotime and maxtotime; a time before the earliest start falls on the next day (an end
-- also when equal to it). Days in a free-day block of a category the schedule takes have no shifts.
CREATE FUNCTION dbo.shiftinstances("from" timestamp, "to" timestamp)
RETURNS TABLE (weekscheduleid integer, day timestamp, mindatetimefrom timestamp, maxdatetimefrom timestamp,
               standarddatetimefrom timestamp, mindatetimeto timestamp, maxdatetimeto timestamp, hours numeric(18,4)) AS $$
    SELECT s.weekscheduleid, d.day,
           d.day + s.minfromtime,
           d.day + s.maxfromtime + CASE WHEN s.maxfromtime < s.minfromtime THEN interval '1 day' ELSE interval '0' END,
           d.day + s.standardfromtime + CASE WHEN s.standardfromtime < s.minfromtime THEN interval '1 day' ELSE interval '0' END,
           d.day + s.mintotime + CASE WHEN s.mintotime <= s.minfromtime THEN interval '1 day' ELSE interval '0' END,
           d.day + s.maxtotime + CASE WHEN s.maxtotime <= s.minfromtime THEN interval '1 day' ELSE interval '0' END,
           s.hours
    FROM generate_series(date_trunc('day', $1), $2 - interval '1 microsecond', interval '1 day') AS d(day)
    JOIN dbo.shifts s ON s.weekday = extract(isodow FROM d.day)
    WHERE NOT EXISTS (
        SELECT 1
        FROM dbo.weekschedulefreeblockcats wf
        JOIN dbo.freedayblocks fb ON fb.freeblockcatid = wf.freeblockcatid
        WHERE wf.weekscheduleid = s.weekscheduleid AND d.day BETWEEN fb.fromdate AND fb.todate)
$$ LANGUAGE sql STABLE;

-- Each day from "from" to before "to" that a duty runs (fromdate to todate, both days included),
-- with the week schedule it follows that day: that of its latest schedule row from that day back
-- (none when that row names an advanced schedule), else that of the person's team. scheduled
-- tells whether the duty follows any schedule; dayhours is its day's hours.
CREATE FUNCTION dbo.dutydays("from" timestamp, "to" timestamp)
RETURNS TABLE (persondutyid integer, personid integer, day timestamp, scheduled boolean, weekscheduleid integer,
               dayhours numeric(18,4)) AS $$
    SELECT pd.persondutyid, pd.personid, d.day,
           ps.persondutyscheduleid IS NOT NULL OR t.weekscheduleid IS NOT NULL,
           CASE WHEN ps.persondutyscheduleid IS NOT NULL THEN ps.weekscheduleid ELSE t.weekscheduleid END,
           coalesce(pd.dayhours, pd.weekhours / 5)
    FROM dbo.personduties pd
    JOIN dbo.persons p ON p.personid = pd.personid
    JOIN dbo.teams t ON t.teamid = p.teamid
    CROSS JOIN LATERAL generate_series(greatest(date_trunc('day', $1), date_trunc('day', pd.fromdate)),
                                       least($2 - interval '1 microsecond', coalesce(pd.todate, $2)), interval '1 day') AS d(day)
    LEFT JOIN LATERAL (
        SELECT s.persondutyscheduleid, s.weekscheduleid
        FROM dbo.persondutyschedules s
        WHERE s.persondutyid = pd.persondutyid AND s.fromdate <= d.day
        ORDER BY s.fromdate DESC
        LIMIT 1) ps ON true
$$ LANGUAGE sql STABLE;

-- The shifts of every person's duties on the days from "from" to before "to".
CREATE FUNCTION dbo.computepersonshifts("from" timestamp, "to" timestamp)
RETURNS TABLE (personid integer, persondutyid integer, hours numeric(18,4), mindatetimefrom timestamp,
               maxdatetimefrom timestamp, standarddatetimefrom timestamp, mindatetimeto timestamp, maxdatetimeto timestamp) AS $$
    SELECT dd.personid, dd.persondutyid, si.hours, si.mindatetimefrom, si.maxdatetimefrom, si.standarddatetimefrom,
           si.mindatetimeto, si.maxdatetimeto
    FROM dbo.dutydays($1, $2) dd
    JOIN dbo.shiftinstances($1, $2) si ON si.weekscheduleid = dd.weekscheduleid AND si.day = dd.day
$$ LANGUAGE sql STABLE;

-- The time a duty's block presences (vacations, holidays) take on each of its days from "from" to
-- before "to": a whole day is "hours" long from "base", the start of the day's first shift with the
-- hours of its shifts; a duty without any schedule takes its day hours from midnight. A day
-- without a shift in the duty's schedule takes no time.
CREATE FUNCTION dbo.dutyblockdays("from" timestamp, "to" timestamp)
RETURNS TABLE (persondutyid integer, personid integer, day timestamp, base timestamp, hours numeric(18,4)) AS $$
    WITH si AS (SELECT * FROM dbo.shiftinstances($1, $2)),
    sd AS (SELECT si.weekscheduleid, si.day, min(si.standarddatetimefrom) AS base, sum(si.hours) AS hours
           FROM si GROUP BY si.weekscheduleid, si.day)
    SELECT dd.persondutyid, dd.personid, dd.day,
           CASE WHEN dd.scheduled THEN sd.base ELSE dd.day END,
           CASE WHEN dd.scheduled THEN sd.hours ELSE dd.dayhours END
    FROM dbo.dutydays($1, $2) dd
    LEFT JOIN sd ON sd.weekscheduleid = dd.weekscheduleid AND sd.day = dd.day
    WHERE NOT dd.scheduled OR sd.base IS NOT NULL
$$ LANGUAGE sql STABLE;

-- The part (fraction) of day "day" that a block from datefrom + timefrom to dateto + timeto
-- (fractions of a day, as in vacations) takes.
CREATE FUNCTION dbo.blockpart(day timestamp, datefrom timestamp, timefrom numeric, dateto timestamp, timeto numeric,
    OUT partfrom numeric, OUT partto numeric) AS $$
    SELECT CASE WHEN $1 = date_trunc('day', $2) THEN $3 ELSE 0 END,
           CASE WHEN $1 = date_trunc('day', $4) THEN $5 ELSE 1 END
$$ LANGUAGE sql IMMUTABLE;

-- The block presences of the days from "from" to "to" (both included): each vacation on each of its
-- days, and each holiday for each duty, placed on the duty's day (dutyblockdays: the vacation's or
-- holiday's fraction of the day's hours from the day's start). A vacation does not count on a
-- holiday. Holiday rows carry vacationid 0.
CREATE FUNCTION dbo.computeblockpresence("from" timestamp, "to" timestamp)
RETURNS TABLE (vacationid integer, holidayid integer, personid integer, persondutyid integer, activityid integer,
               datetimefrom timestamp, datetimeto timestamp) AS $$
    WITH b AS (SELECT * FROM dbo.dutyblockdays(date_trunc('day', $1), date_trunc('day', $2) + interval '1 day'))
    SELECT v.vacationid, NULL::integer, b.personid, v.persondutyid, v.activityid,
           b.base + interval '1 hour' * (p.partfrom * b.hours)::float8,
           b.base + interval '1 hour' * (p.partto * b.hours)::float8
    FROM dbo.vacations v
    JOIN b ON b.persondutyid = v.persondutyid AND b.day BETWEEN date_trunc('day', v.datefrom) AND v.dateto
    CROSS JOIN LATERAL dbo.blockpart(b.day, v.datefrom, v.timefrom, v.dateto, v.timeto) p
    WHERE p.partto > p.partfrom
      AND NOT EXISTS (SELECT 1 FROM dbo.holidays h WHERE date_trunc('day', h.dt) = b.day)
    UNION ALL
    SELECT 0, h.holidayid, b.personid, b.persondutyid, h.activityid,
           b.base + interval '1 hour' * (h.timefrom * b.hours)::float8,
           b.base + interval '1 hour' * (h.timeto * b.hours)::float8
    FROM dbo.holidays h
    JOIN b ON b.day = date_trunc('day', h.dt)
    WHERE h.timeto > h.timefrom
$$ LANGUAGE sql STABLE;

-- Days and hours a vacation of the duty from datefrom + timefrom to dateto + timeto would take, as
-- computeblockpresence counts them.
CREATE FUNCTION dbo.vacationlength(persondutyid integer, datefrom timestamp, dateto timestamp, timefrom numeric,
    timeto numeric, OUT days float8, OUT hours float8) AS $$
    SELECT coalesce(sum(p.partto - p.partfrom), 0)::float8, coalesce(sum((p.partto - p.partfrom) * b.hours), 0)::float8
    FROM dbo.dutyblockdays(date_trunc('day', $2), date_trunc('day', $3) + interval '1 day') b
    CROSS JOIN LATERAL dbo.blockpart(b.day, $2, $4, $3, $5) p
    WHERE b.persondutyid = $1 AND p.partto > p.partfrom
      AND NOT EXISTS (SELECT 1 FROM dbo.holidays h WHERE date_trunc('day', h.dt) = b.day)
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.vacationlengthtab(persondutyid integer, datefrom timestamp, dateto timestamp, timefrom numeric, timeto numeric)
RETURNS TABLE (value float8) AS $$
    SELECT l.days FROM dbo.vacationlength($1, $2, $3, $4, $5) l
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.vacationlengthtab_hours(persondutyid integer, datefrom timestamp, dateto timestamp, timefrom numeric, timeto numeric)
RETURNS TABLE (value float8) AS $$
    SELECT l.hours FROM dbo.vacationlength($1, $2, $3, $4, $5) l
$$ LANGUAGE sql STABLE;

-- For each duty's fund activity, the point its fund is counted from at refdate: the start of the
-- latest month up to refdate whose sums were saved, with the hours the month started with;
-- without one the duty's start with its first year's fund.
CREATE FUNCTION dbo.persondutyactivityfundreferences(refdate timestamp)
RETURNS TABLE (persondutyid integer, activityid integer, refdate timestamp, refhours numeric(18,4)) AS $$
    SELECT pda.persondutyid, pda.activityid, coalesce(ms.month, pd.fromdate),
           coalesce(ms.monthstarthours, pda.firstyearfund, 0)
    FROM dbo.persondutyactivities pda
    JOIN dbo.personduties pd ON pd.persondutyid = pda.persondutyid
    LEFT JOIN LATERAL (
        SELECT s.month, s.monthstarthours
        FROM dbo.persondutymonthactivitysums s
        WHERE s.persondutyid = pda.persondutyid AND s.activityid = pda.activityid AND s.month <= $1
        ORDER BY s.month DESC
        LIMIT 1) ms ON true
$$ LANGUAGE sql STABLE;

-- The effective passes of people from "from" to before "to", and for each person also his last pass
-- before "from" and his first from "to" on, so that presences crossing the range's ends come whole.
-- presauthid: the authorization of the work time change that made the pass.
CREATE FUNCTION dbo.computeauthenticationsext("from" timestamp, "to" timestamp)
RETURNS TABLE (authenticationid integer, personid integer, requesttime timestamp, toareaid integer, persondutyid integer,
               activityid integer, note text, createdwtcid integer, authtype smallint, authentdeviceid integer,
               dbwritetime timestamp, presauthid integer) AS $$
    WITH inrange AS (
        SELECT a.authenticationid FROM dbo.effauthentications a
        WHERE a.personid IS NOT NULL AND a.requesttime >= $1 AND a.requesttime < $2
        UNION ALL
        SELECT e.authenticationid
        FROM (SELECT DISTINCT a.personid FROM dbo.effauthentications a WHERE a.personid IS NOT NULL) p
        CROSS JOIN LATERAL (
            (SELECT a.authenticationid FROM dbo.effauthentications a
             WHERE a.personid = p.personid AND a.requesttime < $1
             ORDER BY a.requesttime DESC, a.dbwritetime DESC LIMIT 1)
            UNION ALL
            (SELECT a.authenticationid FROM dbo.effauthentications a
             WHERE a.personid = p.personid AND a.requesttime >= $2
             ORDER BY a.requesttime, a.dbwritetime LIMIT 1)) e
    )
    SELECT a.authenticationid, a.personid, a.requesttime, a.toareaid, a.persondutyid, a.activityid, a.note,
           a.createdwtcid, a.authtype, a.authentdeviceid, a.dbwritetime, w.presauthid
    FROM dbo.authentications a
    JOIN inrange i ON i.authenticationid = a.authenticationid
    LEFT JOIN dbo.worktimechanges w ON w.worktimechangeid = a.createdwtcid
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.computeauthentications("from" timestamp, "to" timestamp)
RETURNS TABLE (authenticationid integer, personid integer, requesttime timestamp, toareaid integer, persondutyid integer,
               activityid integer, note text, createdwtcid integer, authtype smallint, authentdeviceid integer,
               dbwritetime timestamp) AS $$
    SELECT a.authenticationid, a.personid, a.requesttime, a.toareaid, a.persondutyid, a.activityid, a.note,
           a.createdwtcid, a.authtype, a.authentdeviceid, a.dbwritetime
    FROM dbo.computeauthenticationsext($1, $2) a
$$ LANGUAGE sql STABLE;

-- The logged person may change the passes of the person: the system itself (null) always, others
-- through a role relation for passes (visiblepersons).
CREATE FUNCTION dbo.maychangepasses(loggedpersonid integer, personid integer) RETURNS boolean AS $$
    SELECT $1 IS NULL OR EXISTS (
        SELECT 1 FROM dbo.visiblepersons vp
        WHERE vp.masterpersonid = $1 AND vp.relatedpersonid = $2 AND vp.canchangepasspresence)
$$ LANGUAGE sql STABLE;

-- A change of the person's passes from "from" to before "to" (an open "to": at "from" only) by the
-- logged person. Made by one who may change his passes, it is authorized at once; made by another
-- (the person himself) it waits for an authorization, and it may not alter what an authorized
-- change made: a pass in the range, or the presence running at "from" (error 50004).
-- Returns the new work time change.
CREATE FUNCTION dbo.newworktimechange(loggedpersonid integer, personid integer, persondutyid integer, areaid integer,
    activityid integer, "from" timestamp, "to" timestamp, wtctype smallint, note text) RETURNS integer AS $$
DECLARE
    mayalter boolean := dbo.maychangepasses(loggedpersonid, personid);
    presauthid integer;
    wtcid integer;
BEGIN
    IF NOT mayalter AND (
        EXISTS (SELECT 1 FROM dbo.effauthentications a JOIN dbo.worktimechanges w ON w.worktimechangeid = a.createdwtcid
                WHERE a.personid = newworktimechange.personid AND w.presauthid IS NOT NULL
                  AND a.requesttime >= "from" AND (a.requesttime < "to" OR "to" IS NULL AND a.requesttime = "from"))
        OR EXISTS (SELECT 1
                   FROM (SELECT a.createdwtcid, a.toareaid, a.activityid FROM dbo.effauthentications a
                         WHERE a.personid = newworktimechange.personid AND a.requesttime < "from"
                         ORDER BY a.requesttime DESC, a.dbwritetime DESC LIMIT 1) l
                   JOIN dbo.worktimechanges w ON w.worktimechangeid = l.createdwtcid
                   WHERE w.presauthid IS NOT NULL AND (l.toareaid IS NOT NULL OR l.activityid IS NOT NULL))) THEN
        RAISE EXCEPTION USING ERRCODE = '50004', MESSAGE = 'Požadovaná úprava by pozměnila už autorizovanou prezenci.';
    END IF;
    IF mayalter THEN
        INSERT INTO dbo.presenceauthorizations (authorizedat, authorizedby) VALUES (LOCALTIMESTAMP, loggedpersonid)
        RETURNING presenceauthorizations.presauthid INTO presauthid;
    END IF;
    INSERT INTO dbo.worktimechanges (personid, madeby, madeat, changetype, startdatetime, enddatetime, persondutyid, areaid,
                                     activityid, note, presauthid)
    VALUES (personid, loggedpersonid, LOCALTIMESTAMP, wtctype, "from", "to", persondutyid, areaid, activityid, note, presauthid)
    RETURNING worktimechanges.worktimechangeid INTO wtcid;
    RETURN wtcid;
END $$ LANGUAGE plpgsql;

-- Sets the person's presence from "from" to before "to" (an open "to": from "from" until his next
-- pass) to the area and activity, or to absence when both are null, by a work time change of the
-- logged person: the passes in the range are taken back, a pass at "from" starts the new presence
-- (or ends the running one for an absence) and a pass at "to" goes on with what was there before.
CREATE FUNCTION dbo.setpresenceforchange(wtcid integer) RETURNS void AS $$
DECLARE
    w dbo.worktimechanges;
    atfrom dbo.authentications;
    atto dbo.authentications;
    present boolean;
BEGIN
    SELECT * INTO w FROM dbo.worktimechanges WHERE worktimechangeid = wtcid;
    present := w.areaid IS NOT NULL OR w.activityid IS NOT NULL;
    SELECT a.* INTO atfrom FROM dbo.authentications a
    WHERE a.personid = w.personid AND a.deletedwtcid IS NULL AND a.requesttime < w.startdatetime
    ORDER BY a.requesttime DESC, a.dbwritetime DESC LIMIT 1;
    IF w.enddatetime IS NOT NULL AND NOT EXISTS (
        SELECT 1 FROM dbo.authentications a
        WHERE a.personid = w.personid AND a.deletedwtcid IS NULL AND a.requesttime = w.enddatetime) THEN
        SELECT a.* INTO atto FROM dbo.authentications a
        WHERE a.personid = w.personid AND a.deletedwtcid IS NULL AND a.requesttime < w.enddatetime
        ORDER BY a.requesttime DESC, a.dbwritetime DESC LIMIT 1;
        IF atto.toareaid IS NOT NULL OR atto.activityid IS NOT NULL THEN
            INSERT INTO dbo.authentications (personid, persondutyid, requesttime, activityid, toareaid, authtype, createdwtcid)
            VALUES (w.personid, atto.persondutyid, w.enddatetime, atto.activityid, atto.toareaid, 11, wtcid);
        ELSIF present THEN
            INSERT INTO dbo.authentications (personid, persondutyid, requesttime, authtype, createdwtcid)
            VALUES (w.personid, w.persondutyid, w.enddatetime, 11, wtcid);
        END IF;
    END IF;
    UPDATE dbo.authentications a SET deletedwtcid = wtcid
    WHERE a.personid = w.personid AND a.deletedwtcid IS NULL AND a.createdwtcid IS DISTINCT FROM wtcid
      AND a.requesttime >= w.startdatetime
      AND (a.requesttime < w.enddatetime OR w.enddatetime IS NULL AND a.requesttime = w.startdatetime);
    IF present OR atfrom.toareaid IS NOT NULL OR atfrom.activityid IS NOT NULL THEN
        INSERT INTO dbo.authentications (personid, persondutyid, requesttime, activityid, toareaid, authtype, note, createdwtcid)
        VALUES (w.personid, w.persondutyid, w.startdatetime, w.activityid, w.areaid, 11, w.note, wtcid);
    END IF;
END $$ LANGUAGE plpgsql;

CREATE FUNCTION dbo.setpresence(loggedpersonid integer, personid integer, persondutyid integer, areaid integer, activityid integer,
    "from" timestamp, "to" timestamp, wtctype smallint, note text) RETURNS void AS $$
    SELECT dbo.setpresenceforchange(dbo.newworktimechange($1, $2, $3, $4, $5, $6, $7, $8, $9));
$$ LANGUAGE sql;

-- Deletes the presence that the pass starts (up to the person's next pass, which goes too when it
-- is a leave that then ends nothing) by a work time change of type changetype.
CREATE FUNCTION dbo.deletepresence(deletedbypersonid integer, authenticationid integer, changetype smallint, OUT wtcid integer) AS $$
DECLARE
    a dbo.authentications;
    nextat timestamp;
BEGIN
    SELECT * INTO a FROM dbo.authentications au WHERE au.authenticationid = deletepresence.authenticationid AND au.deletedwtcid IS NULL;
    IF a.authenticationid IS NULL THEN
        RETURN;
    END IF;
    SELECT min(n.requesttime) INTO nextat FROM dbo.authentications n
    WHERE n.personid = a.personid AND n.deletedwtcid IS NULL AND n.requesttime > a.requesttime;
    wtcid := dbo.newworktimechange(deletedbypersonid, a.personid, a.persondutyid, NULL, NULL, a.requesttime, nextat, changetype, NULL);
    PERFORM dbo.setpresenceforchange(wtcid);
    IF NOT EXISTS (SELECT 1 FROM (SELECT l.toareaid, l.activityid FROM dbo.effauthentications l
                                  WHERE l.personid = a.personid AND l.requesttime < nextat
                                  ORDER BY l.requesttime DESC, l.dbwritetime DESC LIMIT 1) l
                   WHERE l.toareaid IS NOT NULL OR l.activityid IS NOT NULL) THEN
        UPDATE dbo.authentications n SET deletedwtcid = wtcid
        WHERE n.personid = a.personid AND n.deletedwtcid IS NULL AND n.requesttime = nextat AND n.toareaid IS NULL AND n.activityid IS NULL;
    END IF;
END $$ LANGUAGE plpgsql;

-- Undoes the person's last work time change (its passes go, the passes it took back come back) and
-- returns its id, null when he has none; an authorized change stays (error 50004).
CREATE FUNCTION dbo.deletelastworktimechange(personid integer, OUT worktimechangeid integer) AS $$
DECLARE
    presauthid integer;
BEGIN
    SELECT w.worktimechangeid, w.presauthid INTO worktimechangeid, presauthid
    FROM dbo.worktimechanges w
    WHERE w.personid = deletelastworktimechange.personid
    ORDER BY w.madeat DESC, w.worktimechangeid DESC
    LIMIT 1;
    IF presauthid IS NOT NULL THEN
        RAISE EXCEPTION USING ERRCODE = '50004', MESSAGE = 'Změna pracovní doby je už autorizována.';
    END IF;
    DELETE FROM dbo.authentications a WHERE a.createdwtcid = deletelastworktimechange.worktimechangeid;
    UPDATE dbo.authentications a SET deletedwtcid = NULL WHERE a.deletedwtcid = deletelastworktimechange.worktimechangeid;
    DELETE FROM dbo.worktimechanges w WHERE w.worktimechangeid = deletelastworktimechange.worktimechangeid;
END $$ LANGUAGE plpgsql;

-- A new authorization by authorizedby now; TestAndAuthorizePresences then puts it on the changes
-- and vacations it authorizes.
CREATE FUNCTION dbo.authorizepresence(authorizedby integer, OUT presauthid integer) AS $$
    INSERT INTO dbo.presenceauthorizations (authorizedat, authorizedby) VALUES (LOCALTIMESTAMP, $1)
    RETURNING presenceauthorizations.presauthid;
$$ LANGUAGE sql;

-- Ends the person's presence at leavetime by an automatic leave, when he is present then (his last
-- pass before is an entry or an activity).
CREATE FUNCTION dbo.writepersonautoleave(personid integer, leavetime timestamp) RETURNS void AS $$
    INSERT INTO dbo.authentications (personid, requesttime, authtype)
    SELECT $1, $2, 20
    FROM (SELECT a.toareaid, a.activityid FROM dbo.effauthentications a
          WHERE a.personid = $1 AND a.requesttime <= $2
          ORDER BY a.requesttime DESC, a.dbwritetime DESC LIMIT 1) l
    WHERE l.toareaid IS NOT NULL OR l.activityid IS NOT NULL;
$$ LANGUAGE sql;
