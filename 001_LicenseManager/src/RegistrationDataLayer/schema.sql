-- The registration database (SQLite), created by RegDbDAO_MKII on the first open of an empty file.
-- Dates are text "yyyy-MM-dd HH:mm:ss"; flags are 0/1.

CREATE TABLE products (
    ProductID TEXT PRIMARY KEY,
    ProductName TEXT NOT NULL,
    SoftwareVersionType TEXT NOT NULL DEFAULT '',
    DisplayName TEXT NOT NULL DEFAULT '',
    ExternelName TEXT NOT NULL DEFAULT '',
    ReplyAddress TEXT NOT NULL DEFAULT '',
    DefaultDurationInDays INTEGER NOT NULL DEFAULT 365,
    RequiresLicense INTEGER NOT NULL DEFAULT 1,
    IsDeprecated INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE releases (
    ReleaseID INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductID TEXT NOT NULL,
    UpdateURL TEXT NOT NULL DEFAULT '',
    ReleaseNotes TEXT NOT NULL DEFAULT '',
    VersionNumber TEXT NOT NULL,
    ReleaseDate TEXT NOT NULL,
    IsOfficialRelease INTEGER NOT NULL DEFAULT 0,
    Enabled INTEGER NOT NULL DEFAULT 1
);

-- The people keys are issued to; one owner may hold several registrations.
CREATE TABLE owners (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Email TEXT NOT NULL,
    FirstName TEXT NOT NULL DEFAULT '',
    LastName TEXT NOT NULL DEFAULT '',
    Institute TEXT NOT NULL DEFAULT '',
    Address TEXT NOT NULL DEFAULT '',
    City TEXT NOT NULL DEFAULT '',
    ZIP TEXT NOT NULL DEFAULT '',
    Country TEXT NOT NULL DEFAULT '',
    Phone TEXT NOT NULL DEFAULT '',
    KitOrdered INTEGER NOT NULL DEFAULT 0,
    SentTester INTEGER NOT NULL DEFAULT 0,
    HasQExactive INTEGER NOT NULL DEFAULT 0,
    HasTripleTof INTEGER NOT NULL DEFAULT 0
);

-- One licence key each; MachineID and CheckSum bind it to the machine it was activated on.
CREATE TABLE registrations (
    LicenseKey TEXT PRIMARY KEY,
    ProductID TEXT NOT NULL,
    OwnerID INTEGER NOT NULL,
    MachineID TEXT NOT NULL DEFAULT '',
    CheckSum TEXT NOT NULL DEFAULT '',
    SoftwareVersionNr TEXT NOT NULL DEFAULT '',
    RegistrationDate TEXT NOT NULL DEFAULT '',
    ActivationDate TEXT NOT NULL DEFAULT '',
    ExpirationDate TEXT NOT NULL DEFAULT '',
    LicenseType TEXT NOT NULL DEFAULT '',
    IP TEXT NOT NULL DEFAULT '',
    IssuedBy TEXT NOT NULL DEFAULT '',
    Note TEXT NOT NULL DEFAULT '',
    IsTrial INTEGER NOT NULL DEFAULT 0,
    Enabled INTEGER NOT NULL DEFAULT 1,
    ZohoLinked INTEGER NOT NULL DEFAULT 0
);

-- Usage pings the installed programs send.
CREATE TABLE usage (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    LicenseKey TEXT NOT NULL,
    VersionNr TEXT NOT NULL DEFAULT '',
    PingTime TEXT NOT NULL,
    IP TEXT NOT NULL DEFAULT ''
);
CREATE INDEX usage_key ON usage (LicenseKey);

-- Seed products, one per product icon of the tool, so a fresh database can be tried at once.
INSERT INTO products (ProductID, ProductName, SoftwareVersionType, DisplayName, ExternelName, ReplyAddress, DefaultDurationInDays) VALUES
    ('GEN-STD', 'Genesis', 'Standard', 'Genesis Standard', 'Standard', 'licensing@company.example', 365),
    ('HTRMS-STD', 'HTRMSConverter', 'Standard', 'HTRMSConverter Standard', 'Standard', 'licensing@company.example', 365),
    ('PTP-STD', 'PTPChecker', 'Standard', 'PTPChecker Standard', 'Standard', 'licensing@company.example', 365),
    ('PUL-STD', 'Pulsar', 'Standard', 'Pulsar Standard', 'Standard', 'licensing@company.example', 365),
    ('QUIC-STD', 'QuiC', 'Standard', 'QuiC Standard', 'Standard', 'licensing@company.example', 365),
    ('SD-STD', 'SpectroDive', 'Standard', 'SpectroDive Standard', 'Standard', 'licensing@company.example', 365),
    ('SM-STD', 'SpectroMine', 'Standard', 'SpectroMine Standard', 'Standard', 'licensing@company.example', 365),
    ('SN-STD', 'Spectronaut', 'Standard', 'Spectronaut Standard', 'Standard', 'licensing@company.example', 365),
    ('SNP-STD', 'SpectronautPulsar', 'Standard', 'SpectronautPulsar Standard', 'Standard', 'licensing@company.example', 365),
    ('SNX-STD', 'SpectronautX', 'Standard', 'SpectronautX Standard', 'Standard', 'licensing@company.example', 365);
