-- DalnoRen 数据库结构: sqlite3 App_Data/dalnoren.db < App_Data/schema.sql
create table helpcontent(
  HelpId integer primary key autoincrement,
  ParentId integer not null default 0,
  Title varchar(200) not null,
  Content text,
  AddTime datetime,
  Key varchar(200),
  Layer varchar(400) not null,
  SortNumber integer not null default 0
);
create table feedback(
  FeedBackId integer primary key autoincrement,
  HelpId integer not null,
  Content text,
  AddTime datetime,
  Survey integer not null default 0
);
create table admin(
  AdminId integer primary key autoincrement,
  UserName varchar(50) not null unique,
  UserPwd varchar(100) not null, -- Base64(盐):Base64(PBKDF2-SHA256,10万次,32字节), 见 BLL.Admin
  AddTime datetime,
  IsSys integer not null default 0
);
insert into admin(UserName,UserPwd,AddTime,IsSys) values('admin','hdT4dz6wMHz1W/WWkqYBLQ==:J6XkI5P//79UztuceDtoUdMiB+f9XFd1DXOhf9urVM4=',datetime('now','localtime'),1);
