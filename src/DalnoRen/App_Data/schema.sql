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
  UserPwd varchar(50) not null,
  AddTime datetime,
  IsSys integer not null default 0
);
insert into admin(UserName,UserPwd,AddTime,IsSys) values('admin','admin888',datetime('now','localtime'),1);
