-- Procedures and functions of the product database (schema dbo), called through the function
-- imports of CsbehereDataModel (EF ExecuteFunction / CreateQuery) and the code's raw SQL. A
-- procedure's output parameters are OUT parameters, returned as its one row. Run after schema.sql.

-- Who makes the changes of the coming SaveChanges (CsbehereDbContext.SaveChanges calls one of
-- these first): the person, or unknown. Kept for the session in the setting csbehere.personid
-- ('' = nobody, the system itself; 'unknown'), for the triggers that record it.
CREATE FUNCTION dbo.setupcontext_person(personid integer) RETURNS void AS $$
    SELECT set_config('csbehere.personid', coalesce(personid::text, ''), false);
$$ LANGUAGE sql;

CREATE FUNCTION dbo.setupcontext_unknown() RETURNS void AS $$
    SELECT set_config('csbehere.personid', 'unknown', false);
$$ LANGUAGE sql;

-- A door of the controller opened from software (a person's app, or the desktop), granted or not.
CREATE FUNCTION dbo.writeswdooropen(controllerid integer, personid integer, accepted boolean,
    requesttime timestamp, responsetime timestamp, OUT dooropeningid integer) AS $$
    INSERT INTO dbo.dooropenings (controllerid, personid, accepted, requesttime, responsetime)
    VALUES ($1, $2, $3, $4, $5)
    RETURNING dooropenings.dooropeningid;
$$ LANGUAGE sql;

-- The shifts of every week schedule on each day from "from" to before "to": a shift of the day's
-- weekday (1 Monday .. 7 Sunday) starts between minfromtime and maxfromtime and ends between
-- mintotime and maxtotime; a time before minfromtime (an end also at it) is the next day's. Days in a
-- free-day block of a category the schedule takes (weekschedulefreeblockcats) have no shifts.
CREATE FUNCTION dbo.computeshiftinstances("from" timestamp, "to" timestamp)
RETURNS TABLE (weekscheduleid integer, mindatetimefrom timestamp, maxdatetimefrom timestamp,
               mindatetimeto timestamp, maxdatetimeto timestamp, hours numeric(18,4)) AS $$
    SELECT s.weekscheduleid,
           d.day + s.minfromtime,
           d.day + s.maxfromtime + CASE WHEN s.maxfromtime < s.minfromtime THEN interval '1 day' ELSE interval '0' END,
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
