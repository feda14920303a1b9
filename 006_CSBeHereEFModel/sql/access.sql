-- Access decisions and their records (job D1): who may pass which reader when, and what a pass, a
-- door opening or a signal writes. Run after schema.sql and procedures.sql.

-- The time lies in a shift of the week schedule (from its earliest start to its latest end).
CREATE FUNCTION dbo.inweekschedule(weekscheduleid integer, t timestamp) RETURNS boolean AS $$
BEGIN
    RETURN EXISTS (SELECT 1 FROM dbo.shiftinstances(t - interval '1 day', t + interval '1 day') si
                   WHERE si.weekscheduleid = inweekschedule.weekscheduleid AND si.mindatetimefrom <= t AND t < si.maxdatetimeto);
END $$ LANGUAGE plpgsql STABLE;

-- The person may pass the device at the time through one of his roles: a role controlling access by
-- areas (Level2) gives it by its access to the area the device leads into, or for a device leading
-- out of all areas by its no-area access; a role controlling access by devices (Level3) by its
-- access to the device. An access by week schedule holds in the schedule's shifts; an advanced
-- schedule has no shifts the database knows, so it gives no access.
CREATE FUNCTION dbo.canaccess_pad(t timestamp, authentdeviceid integer, personid integer) RETURNS boolean AS $$
    SELECT EXISTS (
        SELECT 1
        FROM dbo.person_allroles par
        JOIN dbo.roles r ON r.roleid = par.roleid
        JOIN dbo.authentdevices d ON d.authentdeviceid = $2
        LEFT JOIN dbo.roleareas ra ON r.accesscontroltype = 2 AND ra.roleid = r.roleid AND ra.areaid = d.toareaid
        LEFT JOIN dbo.rolenoareas rn ON r.accesscontroltype = 2 AND d.toareaid IS NULL AND rn.roleid = r.roleid
        LEFT JOIN dbo.roledevices rd ON r.accesscontroltype = 3 AND rd.roleid = r.roleid AND rd.authentdeviceid = d.authentdeviceid
        WHERE par.personid = $3
          AND coalesce(ra.accesstype, rn.accesstype, rd.accesstype) = 1
          AND dbo.inweekschedule(coalesce(ra.weekscheduleid, rn.weekscheduleid, rd.weekscheduleid), $1))
$$ LANGUAGE sql STABLE;

-- The person may use the terminal button at the time through one of his roles (by week schedule).
CREATE FUNCTION dbo.canaccess_ptb(t timestamp, terminalbuttonid integer, personid integer) RETURNS boolean AS $$
    SELECT EXISTS (
        SELECT 1
        FROM dbo.person_allroles par
        JOIN dbo.roleterminalbuttons rtb ON rtb.roleid = par.roleid AND rtb.terminalbuttonid = $2
        WHERE par.personid = $3 AND rtb.accesstype = 1 AND dbo.inweekschedule(rtb.weekscheduleid, $1))
$$ LANGUAGE sql STABLE;

-- The keys a controller reading matches, by what the reader delivers: 'wiegand26' (3 bytes),
-- 'viscode' (4 bytes, MIVEZO), 'fullem' (5 bytes EM) or 'fullrfid' (the chip as read: EM
-- descriptor or Mifare UID), those of a person first.
CREATE FUNCTION dbo.readkeys(kind text, code bytea)
RETURNS TABLE (personkeyid integer, personid integer, persondutyid integer) AS $$
    SELECT k.personkeyid, k.personid, k.persondutyid
    FROM dbo.personkeys k
    WHERE CASE $1 WHEN 'wiegand26' THEN k.wiegand26 = $2
                  WHEN 'viscode' THEN k.viscode = $2
                  WHEN 'fullem' THEN k.fullem = $2
                  ELSE k.keytechid IN (2, 5) AND k.keybinarydata1 = $2 OR k.fullem = $2 END
    ORDER BY k.personid IS NULL, k.personkeyid
$$ LANGUAGE sql STABLE;

-- A controller's reading at its reader (device devicetechid + keybinarydata): granted (1) when the
-- key's person may pass the device then; only a signal (2) when he may not but is already in the
-- area the device leads into (someone else reads his chip there); denied (0) otherwise, as for an
-- unknown reader or chip.
CREATE FUNCTION dbo.canaccess_read(at timestamp, devicetechid smallint, keybinarydata bytea, kind text, code bytea) RETURNS smallint AS $$
    SELECT CASE WHEN bool_or(dbo.canaccess_pad($1, d.authentdeviceid, k.personid)) THEN 1
                WHEN bool_or(ps.toareaid = d.toareaid) THEN 2
                ELSE 0 END::smallint
    FROM dbo.authentdevices d
    JOIN dbo.readkeys($4, $5) k ON k.personid IS NOT NULL
    JOIN dbo.personstates ps ON ps.personid = k.personid
    WHERE d.devicetechid = $2 AND d.keybinarydata1 = $3
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.canaccess_wiegand26(at timestamp, devicetechid smallint, keybinarydata bytea, wiegand26 bytea) RETURNS smallint AS $$
    SELECT coalesce(dbo.canaccess_read($1, $2, $3, 'wiegand26', $4), 0::smallint)
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.canaccess_viscode(at timestamp, devicetechid smallint, keybinarydata bytea, viscode bytea) RETURNS smallint AS $$
    SELECT coalesce(dbo.canaccess_read($1, $2, $3, 'viscode', $4), 0::smallint)
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.canaccess_fullem(at timestamp, devicetechid smallint, keybinarydata bytea, fullem bytea) RETURNS smallint AS $$
    SELECT coalesce(dbo.canaccess_read($1, $2, $3, 'fullem', $4), 0::smallint)
$$ LANGUAGE sql STABLE;

CREATE FUNCTION dbo.canaccess_fullrfid(at timestamp, devicetechid smallint, keybinarydata bytea, fullrfid bytea) RETURNS smallint AS $$
    SELECT coalesce(dbo.canaccess_read($1, $2, $3, 'fullrfid', $4), 0::smallint)
$$ LANGUAGE sql STABLE;

-- A person's NFC tag (at "time", else now): the person by his nick, the tag's device, whether he may
-- pass it, and the serial number of the controller whose door the tag opens.
CREATE FUNCTION dbo.canaccess_nfc("time" timestamp, nfcid bytea, nick varchar, OUT canaccess boolean, OUT personid integer,
    OUT authentdeviceid integer, OUT controllerserialnr bytea) AS $$
BEGIN
    SELECT p.personid INTO personid FROM dbo.persons p WHERE p.nick = canaccess_nfc.nick;
    SELECT d.authentdeviceid, c.serialnr INTO authentdeviceid, controllerserialnr
    FROM dbo.authentdevices d LEFT JOIN dbo.controllers c ON c.controllerid = d.controllerid
    WHERE d.devicetechid = 4 AND d.keybinarydata1 = nfcid;
    IF personid IS NULL THEN
        RAISE EXCEPTION 'Neznámý uživatel %.', nick;
    END IF;
    IF authentdeviceid IS NULL THEN
        RAISE EXCEPTION 'Neznámý NFC tag.';
    END IF;
    canaccess := dbo.canaccess_pad(coalesce("time", LOCALTIMESTAMP), authentdeviceid, personid);
END $$ LANGUAGE plpgsql;

-- The activity a pass into an area through the device gets: the first one of the device's group
-- (devgroupactivities by priority) that the person may use.
CREATE FUNCTION dbo.deviceactivity(authentdeviceid integer, personid integer) RETURNS integer AS $$
    SELECT dga.activityid
    FROM dbo.authentdevices d
    JOIN dbo.devgroupactivities dga ON dga.devicegroupid = d.devicegroupid
    JOIN dbo.person_allactivities pa ON pa.personid = $2 AND pa.activityid = dga.activityid
    WHERE d.authentdeviceid = $1 AND d.toareaid IS NOT NULL
    ORDER BY dga.priority
    LIMIT 1
$$ LANGUAGE sql STABLE;

-- An access at a device: a granted one is the person's pass (authentication) into the area the
-- device leads into, with the activity of the device's group; a door of the controller opened or
-- refused is a door opening. Returns their ids (null for what was not written).
CREATE FUNCTION dbo.writeaccess(authentdeviceid integer, controllerid integer, personid integer, personkeyid integer,
    persondutyid integer, authtype smallint, accepted boolean, requesttime timestamp, responsetime timestamp,
    OUT authenticationid integer, OUT dooropeningid integer) AS $$
BEGIN
    IF accepted AND personid IS NOT NULL THEN
        INSERT INTO dbo.authentications (personid, persondutyid, personkeyid, requesttime, activityid, toareaid, authentdeviceid, authtype)
        SELECT writeaccess.personid, writeaccess.persondutyid, writeaccess.personkeyid, writeaccess.requesttime,
               dbo.deviceactivity(d.authentdeviceid, writeaccess.personid), d.toareaid, d.authentdeviceid, writeaccess.authtype
        FROM (SELECT writeaccess.authentdeviceid) x
        LEFT JOIN dbo.authentdevices d ON d.authentdeviceid = x.authentdeviceid
        RETURNING authentications.authenticationid INTO authenticationid;
    END IF;
    IF controllerid IS NOT NULL THEN
        INSERT INTO dbo.dooropenings (controllerid, personid, accepted, requesttime, responsetime)
        VALUES (controllerid, personid, accepted, requesttime, responsetime)
        RETURNING dooropenings.dooropeningid INTO dooropeningid;
    END IF;
END $$ LANGUAGE plpgsql;

-- A reading at a controller's reader, written as writeaccess does (the door being the controller's).
-- A full RFID reader's activity button may set the pass's activity and area (setactivity, setarea)
-- and the activity of the time since the person's last pass, when that was a leave (prevactivityid).
CREATE FUNCTION dbo.writeread(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, kind text, code bytea,
    accepted boolean, requesttime timestamp, responsetime timestamp, rawwieganddata bytea,
    setactivity boolean, activityid integer, prevactivityid integer, setarea boolean, areaid integer,
    OUT authenticationid integer, OUT dooropeningid integer) AS $$
DECLARE
    deviceid integer;
    k record;
    c integer;
BEGIN
    SELECT d.authentdeviceid INTO deviceid FROM dbo.authentdevices d
    WHERE d.devicetechid = writeread.devicetechid AND d.keybinarydata1 = keybinarydata1_device;
    SELECT ctl.controllerid INTO c FROM dbo.controllers ctl WHERE ctl.serialnr = controllerserial;
    SELECT * INTO k FROM dbo.readkeys(kind, code) LIMIT 1;
    SELECT w.authenticationid, w.dooropeningid INTO authenticationid, dooropeningid
    FROM dbo.writeaccess(deviceid, c, k.personid, k.personkeyid, k.persondutyid, 1::smallint, accepted, requesttime, responsetime) w;
    IF authenticationid IS NOT NULL THEN
        UPDATE dbo.authentications a
        SET rawwieganddata = writeread.rawwieganddata,
            activityid = CASE WHEN setactivity THEN writeread.activityid ELSE a.activityid END,
            toareaid = CASE WHEN setarea THEN writeread.areaid ELSE a.toareaid END
        WHERE a.authenticationid = writeread.authenticationid;
        IF setactivity AND prevactivityid IS NOT NULL THEN
            UPDATE dbo.authentications a SET activityid = prevactivityid
            WHERE a.authenticationid = (
                SELECT l.authenticationid FROM dbo.effauthentications l
                WHERE l.personid = k.personid AND l.requesttime < writeread.requesttime
                ORDER BY l.requesttime DESC, l.dbwritetime DESC LIMIT 1)
              AND a.toareaid IS NULL AND a.activityid IS NULL;
        END IF;
    END IF;
END $$ LANGUAGE plpgsql;

-- A chip a reader only signals (canaccess gave SignalOnly): the key's person at the device.
CREATE FUNCTION dbo.writesignal(devicetechid smallint, keybinarydata1_device bytea, kind text, code bytea, signaltime timestamp,
    OUT signalid integer) AS $$
    INSERT INTO dbo.signals (personid, authentdeviceid, signaltime)
    VALUES ((SELECT k.personid FROM dbo.readkeys($3, $4) k LIMIT 1),
            (SELECT d.authentdeviceid FROM dbo.authentdevices d WHERE d.devicetechid = $1 AND d.keybinarydata1 = $2),
            $5)
    RETURNING signals.signalid;
$$ LANGUAGE sql;

-- The 4 bytes of a MIVEZO code sent as a number.
CREATE FUNCTION dbo.viscodebytes(viscode bigint) RETURNS bytea AS $$
    SELECT decode(lpad(to_hex($1 & 4294967295), 8, '0'), 'hex')
$$ LANGUAGE sql IMMUTABLE;

CREATE FUNCTION dbo.writewiegand26access(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, wiegand26 bytea,
    accepted boolean, requesttime timestamp, responsetime timestamp, OUT authenticationid integer, OUT dooropeningid integer,
    chipreadmeandt real, chipreadstandarddev real, discardedbits smallint, rawwieganddata bytea) AS $$
    SELECT w.authenticationid, w.dooropeningid
    FROM dbo.writeread($1, $2, $3, 'wiegand26', $4, $5, $6, $7, $11, false, NULL, NULL, false, NULL) w
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writevisaccess_bigint(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, viscode bigint,
    accepted boolean, requesttime timestamp, responsetime timestamp, OUT authenticationid integer, OUT dooropeningid integer) AS $$
    SELECT w.authenticationid, w.dooropeningid
    FROM dbo.writeread($1, $2, $3, 'viscode', dbo.viscodebytes($4), $5, $6, $7, NULL, false, NULL, NULL, false, NULL) w
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writefullemaccess(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, fullem bytea,
    accepted boolean, requesttime timestamp, responsetime timestamp, OUT authenticationid integer, OUT dooropeningid integer) AS $$
    SELECT w.authenticationid, w.dooropeningid
    FROM dbo.writeread($1, $2, $3, 'fullem', $4, $5, $6, $7, NULL, false, NULL, NULL, false, NULL) w
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writefullrfidaccess(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, fullrfid bytea,
    accepted boolean, requesttime timestamp, responsetime timestamp, chipreadmeandt real, chipreadstandarddev real,
    OUT authenticationid integer, OUT dooropeningid integer, setactivity boolean, activityid integer, prevactivityid integer,
    setarea boolean, areaid integer, discardedbits smallint, rawwieganddata bytea) AS $$
    SELECT w.authenticationid, w.dooropeningid
    FROM dbo.writeread($1, $2, $3, 'fullrfid', $4, $5, $6, $7, $16, coalesce($10, false), $11, $12, coalesce($13, false), $14) w
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writewiegand26signal(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, wiegand26 bytea,
    signaltime timestamp, responsetime timestamp, chipreadmeandt real, chipreadstandarddev real, discardedbits smallint,
    rawwieganddata bytea, OUT signalid integer) AS $$
    SELECT dbo.writesignal($1, $3, 'wiegand26', $4, $5)
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writefullrfidsignal(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, fullrfid bytea,
    signaltime timestamp, responsetime timestamp, chipreadmeandt real, chipreadstandarddev real, discardedbits smallint,
    rawwieganddata bytea, OUT signalid integer) AS $$
    SELECT dbo.writesignal($1, $3, 'fullrfid', $4, $5)
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writevissignal_bigint(devicetechid smallint, controllerserial bytea, keybinarydata1_device bytea, viscode bigint,
    signaltime timestamp, responsetime timestamp, OUT signalid integer) AS $$
    SELECT dbo.writesignal($1, $3, 'viscode', dbo.viscodebytes($4), $5)
$$ LANGUAGE sql;

-- A pass of a person at a software device (authtype: how), and the door of the device's controller.
CREATE FUNCTION dbo.writeswaccess(authentdeviceid integer, authtype smallint, personid integer, accepted boolean,
    requesttime timestamp, responsetime timestamp, OUT authenticationid integer, OUT dooropeningid integer) AS $$
    SELECT w.authenticationid, w.dooropeningid
    FROM dbo.writeaccess($1, (SELECT d.controllerid FROM dbo.authentdevices d WHERE d.authentdeviceid = $1), $3, NULL, NULL, $2, $4, $5, $6) w
$$ LANGUAGE sql;

CREATE FUNCTION dbo.writenfcaccess(authentdeviceid integer, personid integer, accepted boolean, requesttime timestamp,
    responsetime timestamp, OUT authenticationid integer, OUT dooropeningid integer) AS $$
    SELECT w.authenticationid, w.dooropeningid
    FROM dbo.writeaccess($1, (SELECT d.controllerid FROM dbo.authentdevices d WHERE d.authentdeviceid = $1), $2, NULL, NULL, 3::smallint, $3, $4, $5) w
$$ LANGUAGE sql;

-- A granted press of a terminal button with the person's key is his pass at the terminal.
CREATE FUNCTION dbo.writeterminalaccess(terminalbuttonid integer, personkeyid integer, accepted boolean, requesttime timestamp,
    responsetime timestamp, OUT authenticationid integer) AS $$
BEGIN
    INSERT INTO dbo.authentications (personid, persondutyid, personkeyid, requesttime, terminalbuttonid, authtype)
    SELECT k.personid, k.persondutyid, k.personkeyid, $4, $1, 2
    FROM dbo.personkeys k
    WHERE k.personkeyid = $2 AND k.personid IS NOT NULL AND $3
    RETURNING authentications.authenticationid INTO authenticationid;
    -- a refused press writes no pass; the caller takes the id as an int
    authenticationid := coalesce(authenticationid, 0);
END $$ LANGUAGE plpgsql;

-- The device of that technology and key, created or given the name, controller and area.
CREATE FUNCTION dbo.createorupdateauthentdevice(devicetechid smallint, keybinarydata1 bytea, name varchar, controllerid integer,
    toareaid integer, OUT authentdeviceid integer) AS $$
BEGIN
    UPDATE dbo.authentdevices d
    SET name = createorupdateauthentdevice.name, controllerid = createorupdateauthentdevice.controllerid,
        toareaid = createorupdateauthentdevice.toareaid
    WHERE d.devicetechid = createorupdateauthentdevice.devicetechid AND d.keybinarydata1 = createorupdateauthentdevice.keybinarydata1
    RETURNING d.authentdeviceid INTO authentdeviceid;
    IF authentdeviceid IS NULL THEN
        INSERT INTO dbo.authentdevices (name, devicetechid, keybinarydata1, controllerid, toareaid)
        VALUES (name, devicetechid, keybinarydata1, controllerid, toareaid)
        RETURNING authentdevices.authentdeviceid INTO authentdeviceid;
    END IF;
END $$ LANGUAGE plpgsql;

-- A controller reported that it started again.
CREATE FUNCTION dbo.writecontrollerwakeup(controllerserial bytea) RETURNS void AS $$
    INSERT INTO dbo.controllerlogs (controllerid, occuredat, severity, message)
    SELECT c.controllerid, LOCALTIMESTAMP, 0, 'Kontrolér byl spuštěn znovu.'
    FROM dbo.controllers c
    WHERE c.serialnr = $1;
$$ LANGUAGE sql;
