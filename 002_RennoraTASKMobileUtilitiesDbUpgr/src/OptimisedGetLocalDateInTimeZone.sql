-- The local date and time in {{TIME_ZONE}} (a Windows time zone name, as sys.time_zone_info lists them)
-- of a UTC date and time.
CREATE OR ALTER FUNCTION dbo.GetLocalDateInTimeZone
(
    @UtcDate DATETIME
)
RETURNS DATETIME
WITH SCHEMABINDING
AS
BEGIN
    RETURN CONVERT(DATETIME, (@UtcDate AT TIME ZONE 'UTC') AT TIME ZONE '{{TIME_ZONE}}');
END
