-- 课程、课程变更标记和教师表
create table if not exists course (
  id int auto_increment primary key,
  rno varchar(64),
  coursename varchar(500),
  firstletter varchar(10),
  coursenamecn varchar(500),
  courseno varchar(100),
  teachingtime varchar(200),
  strtime varchar(20),
  year int,
  courselevel varchar(50),
  bigcate varchar(50),
  description text,
  description_translate text,
  instructor varchar(1000),
  coinstructor varchar(1000),
  assistant varchar(1000),
  schoolid int,
  depid int,
  depname varchar(200),
  dbname varchar(200),
  category varchar(20),
  hascloudphoto int,
  lang varchar(50),
  memo varchar(1000),
  refpage varchar(1000),
  is_ap_rel int,
  ap_category varchar(200),
  cb_user varchar(100),
  cb_time datetime,
  edit_user varchar(100),
  edit_time datetime
);

create table if not exists course_changed (
  rno varchar(64) primary key
);

create table if not exists teacher (
  id int auto_increment primary key,
  name varchar(200)
);
