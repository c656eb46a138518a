-- The index portfolio database for MariaDB, in place of SQL Server; safe to run again.
CREATE DATABASE IF NOT EXISTS indexportfolio;
CREATE USER IF NOT EXISTS 'indexportfolio'@'localhost' IDENTIFIED BY 'indexportfolio';
GRANT ALL ON indexportfolio.* TO 'indexportfolio'@'localhost';
USE indexportfolio;

CREATE TABLE IF NOT EXISTS IndexPortfolioMaster (
    pPortfolioName VARCHAR(100) NOT NULL PRIMARY KEY,
    nLastUpdateTime BIGINT NOT NULL,
    nStatus CHAR(1) NOT NULL,
    pDealerId VARCHAR(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS IndexPortfolioDetails (
    pPortfolioName VARCHAR(100) NOT NULL,
    nMarketSegmentId INT NOT NULL,
    nToken INT NOT NULL,
    nLastUpdateTime BIGINT NOT NULL,
    nStatus CHAR(1) NOT NULL,
    PRIMARY KEY (pPortfolioName, nMarketSegmentId, nToken)
);

DELIMITER //

-- Operation 1 adds (or revives) the master and the scrip, 2 sets the scrip's status, 3 the master's and all its scrips'.
-- The rows that the last statement matched are the result: 0 when nothing matched.
CREATE OR REPLACE PROCEDURE stp_AddOrDeleteIndexPortfolioMaster(Operation VARCHAR(10), ProfileName VARCHAR(100), LastUpdateTime VARCHAR(20),
    nChar CHAR(1), MarketSegment VARCHAR(20), Token VARCHAR(20), DealerId VARCHAR(50))
BEGIN
    IF Operation = '1' THEN
        INSERT INTO IndexPortfolioMaster VALUES (ProfileName, LastUpdateTime, nChar, DealerId)
            ON DUPLICATE KEY UPDATE nLastUpdateTime = LastUpdateTime, nStatus = nChar, pDealerId = DealerId;
        INSERT INTO IndexPortfolioDetails VALUES (ProfileName, MarketSegment, Token, LastUpdateTime, nChar)
            ON DUPLICATE KEY UPDATE nLastUpdateTime = LastUpdateTime, nStatus = nChar;
    ELSEIF Operation = '2' THEN
        UPDATE IndexPortfolioDetails SET nLastUpdateTime = LastUpdateTime, nStatus = nChar
            WHERE pPortfolioName = ProfileName AND nMarketSegmentId = MarketSegment AND nToken = Token;
    ELSEIF Operation = '3' THEN
        UPDATE IndexPortfolioDetails SET nLastUpdateTime = LastUpdateTime, nStatus = nChar WHERE pPortfolioName = ProfileName;
        UPDATE IndexPortfolioMaster SET nLastUpdateTime = LastUpdateTime, nStatus = nChar WHERE pPortfolioName = ProfileName;
    END IF;
END //

CREATE OR REPLACE PROCEDURE stp_LoadIndexPortfolioDetails_VAPT(LastUpdateTime VARCHAR(20))
BEGIN
    SELECT * FROM IndexPortfolioDetails WHERE nLastUpdateTime > LastUpdateTime
        ORDER BY pPortfolioName, nMarketSegmentId, nToken;
END //

CREATE OR REPLACE PROCEDURE stp_GetIndexPortfolioDetails_VAPT(LastUpdateTime VARCHAR(20), ProfileName VARCHAR(100))
BEGIN
    SELECT * FROM IndexPortfolioDetails WHERE nLastUpdateTime > LastUpdateTime AND pPortfolioName = ProfileName
        ORDER BY nMarketSegmentId, nToken;
END //

CREATE OR REPLACE PROCEDURE stp_LoadIndexPortfolioMaster()
BEGIN
    SELECT MAX(nLastUpdateTime) AS Time1 FROM IndexPortfolioMaster;
END //

CREATE OR REPLACE PROCEDURE stp_LoadAllIndexPortfolioMaster()
BEGIN
    SELECT pPortfolioName, nLastUpdateTime, nStatus FROM IndexPortfolioMaster ORDER BY pPortfolioName;
END //

CREATE OR REPLACE PROCEDURE stp_GetIndexPortfolioMaster_VAPT(ProfileName VARCHAR(100))
BEGIN
    SELECT pPortfolioName, nLastUpdateTime, nStatus FROM IndexPortfolioMaster WHERE pPortfolioName = ProfileName;
END //

CREATE OR REPLACE PROCEDURE stp_UpdateIndexPortfolioMasterStatus(LastUpdateTime VARCHAR(20), ProfileName VARCHAR(100))
BEGIN
    UPDATE IndexPortfolioMaster SET nLastUpdateTime = LastUpdateTime WHERE pPortfolioName = ProfileName;
END //

DELIMITER ;
