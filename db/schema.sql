-- FrameSDK's user database, fitted to the SQL in src/Services/PGUserService.cs.
create extension if not exists pgcrypto;

create table "systemInfo"("systemNo" varchar primary key, "systemName" varchar not null);
create table company("companyNo" varchar primary key, "companyName" varchar not null, "fullName" varchar);
create table department("companyNo" varchar references company, "companyName" varchar, "deptNo" varchar,
    "deptName" varchar not null, primary key ("companyNo", "deptNo"));
-- password holds crypt(password, gen_salt('bf')).
create table users("userNo" varchar primary key, "userName" varchar not null, password varchar not null,
    language varchar not null default 'en', "jobNo" varchar, "lastIp" varchar);
create table "userRole"("userNo" varchar references users, "systemNo" varchar references "systemInfo",
    "roleName" varchar not null, primary key ("userNo", "systemNo"));
create table "userThemes"("userNo" varchar references users, "systemNo" varchar references "systemInfo",
    themes jsonb not null, primary key ("userNo", "systemNo"));

-- rs: 1 on a match, else 401 with every other value null; ip is kept as the last login ip.
create procedure public.user_login(sno varchar, ldata jsonb, ip varchar, INOUT uno varchar, INOUT uname varchar,
    INOUT lan varchar, INOUT rname varchar, INOUT rs integer, INOUT rd json)
language plpgsql as $$
begin
    update users u set "lastIp" = ip
    where u."userNo" = ldata->>'userNo' and u.password = crypt(ldata->>'password', u.password)
    returning u."userNo", u."userName", u.language into uno, uname, lan;
    select "roleName" into rname from "userRole" where "userNo" = uno and "systemNo" = sno;
    select themes into rd from "userThemes" where "userNo" = uno and "systemNo" = sno;
    rs := case when uno is null then 401 else 1 end;
end $$;

-- The two last arguments change nothing in this form.
create function public.get_user_login(sno varchar, uno varchar, smallint, boolean) returns json
language sql stable as $$
    select json_build_object('userNo', u."userNo", 'userName', u."userName", 'language', u.language,
        'roleName', r."roleName", 'themes', t.themes)
    from users u
    left join "userRole" r on r."userNo" = u."userNo" and r."systemNo" = sno
    left join "userThemes" t on t."userNo" = u."userNo" and t."systemNo" = sno
    where u."userNo" = uno
$$;

create procedure public.save_user_themes(uno varchar, sno varchar, sdata jsonb, INOUT rs integer)
language sql as $$
    insert into "userThemes" values (uno, sno, sdata)
    on conflict ("userNo", "systemNo") do update set themes = excluded.themes;
    select 1;
$$;
