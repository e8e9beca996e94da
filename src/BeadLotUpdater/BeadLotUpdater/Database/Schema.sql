-- The application database's tables that BeadLotUpdater reads and writes.
CREATE TABLE FcBeadLot (
    LotId NVARCHAR(100) NOT NULL,
    FluorochromeName NVARCHAR(100) NOT NULL,
    ExpirationDate DATETIME NOT NULL,
    BeadLotFileContent NTEXT NOT NULL
);

CREATE TABLE SpilloverFactor (
    Name NVARCHAR(100) NOT NULL,
    LotId NVARCHAR(100) NOT NULL,
    Factors NTEXT NOT NULL
);

CREATE TABLE ApplicationInfo (
    Version NVARCHAR(20) NOT NULL
);

INSERT INTO ApplicationInfo (Version) VALUES ('1.1.6.0');
