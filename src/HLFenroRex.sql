CREATE TABLE Login(UserId TEXT, Password TEXT, is_EmergencyMode TEXT, is_Loggedin TEXT);
CREATE TABLE Settings(UserId TEXT, isFirstTime INTEGER, isActivated TEXT, is_Reset TEXT);
CREATE TABLE ErrorLog(is_OK INTEGER, Err_Message TEXT);
CREATE TABLE ServiceStatus(is_Running INTEGER);
CREATE TABLE ServiceInit(is_Reload TEXT);
INSERT INTO Settings(isFirstTime, isActivated) VALUES(1, 'False');
INSERT INTO ErrorLog(is_OK, Err_Message) VALUES(NULL, '');
