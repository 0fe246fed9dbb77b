-- The Songs server (MariaDB/MySQL): customers, their groups and PCs, the songs, postal codes,
-- and the SQLite scripts that build a customer's local database (run in scriptID order).

CREATE TABLE postnumre (
    ponr VARCHAR(4) NOT NULL PRIMARY KEY,
    bynavn VARCHAR(50) NOT NULL
);

CREATE TABLE kunder (
    kundeID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    kundenavn VARCHAR(100) NOT NULL,
    adresse VARCHAR(100) NOT NULL,
    sted VARCHAR(100) NULL,
    postnr VARCHAR(4) NOT NULL,
    kontaktperson VARCHAR(100) NOT NULL,
    telefon VARCHAR(20) NOT NULL,
    email VARCHAR(100) NOT NULL UNIQUE,
    password VARCHAR(50) COLLATE utf8mb4_bin NOT NULL,
    tilmeldt DATETIME NOT NULL,
    lastpayment DATETIME NULL,
    isenabled TINYINT(1) NOT NULL DEFAULT 1,
    abonnementer INT NOT NULL DEFAULT 1,
    stamdatadato DATETIME NOT NULL
);

CREATE VIEW view_kunder AS
    SELECT kunder.*, postnumre.bynavn FROM kunder LEFT JOIN postnumre ON kunder.postnr = postnumre.ponr;

CREATE TABLE grupper (
    gruppeID INT NOT NULL PRIMARY KEY,
    gruppenavn VARCHAR(50) NOT NULL
);

CREATE TABLE KunderOgGrupper (
    kundeID INT NOT NULL,
    gruppeID INT NOT NULL,
    approved TINYINT(1) NOT NULL DEFAULT 0,
    PRIMARY KEY (kundeID, gruppeID)
);

-- Every group for every customer, approved or not
CREATE VIEW view_kunderoggrupper AS
    SELECT kunder.kundeID, grupper.gruppeID, grupper.gruppenavn, COALESCE(KunderOgGrupper.approved, 0) AS approved
    FROM kunder CROSS JOIN grupper
    LEFT JOIN KunderOgGrupper ON KunderOgGrupper.kundeID = kunder.kundeID AND KunderOgGrupper.gruppeID = grupper.gruppeID;

CREATE TABLE PCnavne (
    kundeID INT NOT NULL,
    pcnavn VARCHAR(100) NOT NULL,
    IsEnabled TINYINT(1) NOT NULL DEFAULT 1,
    PRIMARY KEY (kundeID, pcnavn)
);

CREATE TABLE Changes (
    kundeID INT NOT NULL,
    dato DATETIME NOT NULL,
    changes BLOB NOT NULL,
    INDEX (kundeID, dato)
);

CREATE TABLE sange (
    sangID INT NOT NULL,
    gruppeID INT NOT NULL,
    usbID INT NOT NULL DEFAULT 0,
    titel VARCHAR(200) NOT NULL,
    filtype VARCHAR(10) NOT NULL,
    bytes LONGBLOB NOT NULL,
    tekst MEDIUMBLOB NULL,
    tekst2 MEDIUMBLOB NULL,
    tekst3 MEDIUMBLOB NULL,
    flip INT NULL,
    flip2 INT NULL,
    PRIMARY KEY (gruppeID, sangID)
);

CREATE TABLE sqlscripts (
    scriptID INT NOT NULL PRIMARY KEY,
    navn VARCHAR(50) NOT NULL,
    script TEXT NOT NULL
);

-- The local database: INT, BOOLEAN, DATETIME and BLOB decide the types that System.Data.SQLite returns
INSERT INTO sqlscripts (scriptID, navn, script) VALUES
(1, 'Sange', 'CREATE TABLE Sange (sangID INT NOT NULL, gruppeID INT NOT NULL, usbID INT, titel TEXT, filtype TEXT, bytes BLOB, tekst BLOB, tekst2 BLOB, tekst3 BLOB, flip INT, flip2 INT, UNIQUE (sangID, gruppeID))'),
(2, 'SangeOgGrupper', 'CREATE TABLE SangeOgGrupper (sangID INT NOT NULL, gruppeID INT NOT NULL, UNIQUE (sangID, gruppeID))'),
(3, 'Grupper', 'CREATE TABLE Grupper (gruppeID INT PRIMARY KEY, gruppenavn TEXT, IsEnabled BOOLEAN)'),
(4, 'PonrBy', 'CREATE TABLE PonrBy (ponr TEXT PRIMARY KEY, bynavn TEXT)'),
(5, 'Admin', 'CREATE TABLE Admin (kundeID INT, kundenavn TEXT, adresse TEXT, sted TEXT, postnr TEXT, kontaktperson TEXT, telefon TEXT, email TEXT, password TEXT, tilmeldt DATETIME, lastpayment DATETIME, IsEnabled BOOLEAN, abonnementer INT, stamdatadato DATETIME, changesdato DATETIME)'),
(6, 'view_admin', 'CREATE VIEW view_admin AS SELECT Admin.*, PonrBy.bynavn FROM Admin LEFT JOIN PonrBy ON Admin.postnr = PonrBy.ponr'),
(7, 'PCnavne', 'CREATE TABLE PCnavne (kundeID INT, pcnavn TEXT, IsEnabled BOOLEAN)'),
(8, 'Playlists', 'CREATE TABLE Playlists (playlistID INT PRIMARY KEY, navn TEXT, dato DATETIME, changedato DATETIME)'),
(9, 'SongsOnPlaylist', 'CREATE TABLE SongsOnPlaylist (playlistID INT, gruppeID INT, sangID INT, sangOrder INT)'),
(10, 'view_songsonplaylist', 'CREATE VIEW view_songsonplaylist AS SELECT SongsOnPlaylist.playlistID, SongsOnPlaylist.sangOrder, Sange.* FROM SongsOnPlaylist INNER JOIN Sange ON Sange.sangID = SongsOnPlaylist.sangID AND Sange.gruppeID = SongsOnPlaylist.gruppeID');
